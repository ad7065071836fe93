/*
 * Builds AutoMapper mappings that turn the card info objects (readers, cards, keys, PINs,
 * certificates and CA certificates) into item view models, and item view models into detail view
 * models. Each item view model can be mapped from several source types. Each such map copies
 * members that match by name and stores the whole source object in the reference property of the
 * same type. Members that hold UI state or verification results are ignored, so mapping leaves
 * them to the view model. Some display text is built while mapping: PIN names use the stored
 * localization service, and detail maps reformat fingerprints.
 */
using AutoMapper;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using System.Linq;

namespace Welmeno.CardManager.ViewModels
{
    public class ViewModelsAutoMapperProfile : Profile
    {
        /// <summary>
        /// Kept for the PIN name mapping, whose lambda runs each time a PinInfo is mapped, long
        /// after the constructor returns.
        /// </summary>
        private readonly ILocalizationService localizationService;
        public ViewModelsAutoMapperProfile(ILocalizationService localizationService)
        {
            // The service is checked before the maps are set up because the PIN Name lambda calls
            // it on every later mapping, not while the profile is built.
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            this.localizationService = localizationService;

            // Mapping the source onto itself through MapFrom puts the ReaderInfo instance itself
            // into the view model's ReaderInfo property. The ignored members are skipped by the
            // mapper, so configuration validation does not report them as unmapped.
            this.CreateMap<ReaderInfo, ReaderInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.Cards, opt => Enumerable.Empty<CardInfoViewModel>())
                .ForMember(m => m.ReaderInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            // Detail maps have no member rules, so they rely on members that have the same name in
            // both types.
            this.CreateMap<ReaderInfoViewModel, ReaderDetailViewModel>();

            // The same view model type gets maps from ReaderInfo, CardInfo and its own info type.
            // Each of these maps fills only the reference property that matches its source.
            this.CreateMap<ReaderInfo, CardInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.Pins, opt => opt.Ignore())
                .ForMember(m => m.Keys, opt => opt.Ignore())
                .ForMember(m => m.ReaderInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<CardInfo, CardInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.Pins, opt => opt.Ignore())
                .ForMember(m => m.Keys, opt => opt.Ignore())
                .ForMember(m => m.CardInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<CardInfoViewModel, CardDetailViewModel>();

            this.CreateMap<ReaderInfo, KeyInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.Certificates, opt => opt.Ignore())
                .ForMember(m => m.ReaderInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<CardInfo, KeyInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.Certificates, opt => opt.Ignore())
                .ForMember(m => m.CardInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            // Fingerprint comes from GetSubjectKeyIdentifier rather than from a member of KeyInfo
            // with the same name.
            this.CreateMap<KeyInfo, KeyInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.Certificates, opt => opt.Ignore())
                .ForMember(m => m.KeyInfo, opt => opt.MapFrom(srcInfo => srcInfo))
                .ForMember(m => m.Fingerprint, opt => opt.MapFrom(src => src.GetSubjectKeyIdentifier()));

            // The detail fingerprint is built from the item view model's Fingerprint. The value
            // first loses every space, so "ab cd" becomes "abcd". The result then goes through
            // SplitBy with 4 and a space, and finally ToUpper.
            this.CreateMap<KeyInfoViewModel, KeyDetailViewModel>()
                .ForMember(m => m.Fingerprint, opt => opt.MapFrom(s => s.Fingerprint.Replace(" ", string.Empty).SplitBy(4, " ").ToUpper()));

            this.CreateMap<ReaderInfo, PinInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.ReaderInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<CardInfo, PinInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.CardInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            // Administration PINs get a localized caption looked up by resource key. Every other
            // PIN type shows its Name converted with ToString.
            this.CreateMap<PinInfo, PinInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.Name, opt => opt.MapFrom(srcInfo => srcInfo.Type == PinType.Administration ? this.localizationService.GetLocalizedText("ViewModelsAutoMapperProfile_MenuItem_AdministrationKey") : srcInfo.Name.ToString()))
                .ForMember(m => m.PinInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<PinInfoViewModel, PinDetailViewModel>();

            // Certificate view models also ignore IsValid and the verification result and
            // exception. None of the sources set these values, so mapping never overwrites them.
            this.CreateMap<ReaderInfo, CertificateInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.IsValid, opt => opt.Ignore())
                .ForMember(m => m.CertificateVerificationResult, opt => opt.Ignore())
                .ForMember(m => m.CertificateVerificationException, opt => opt.Ignore())
                .ForMember(m => m.ReaderInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<CardInfo, CertificateInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.IsValid, opt => opt.Ignore())
                .ForMember(m => m.CertificateVerificationResult, opt => opt.Ignore())
                .ForMember(m => m.CertificateVerificationException, opt => opt.Ignore())
                .ForMember(m => m.CardInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<KeyInfo, CertificateInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.IsValid, opt => opt.Ignore())
                .ForMember(m => m.CertificateVerificationResult, opt => opt.Ignore())
                .ForMember(m => m.CertificateVerificationException, opt => opt.Ignore())
                .ForMember(m => m.KeyInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            // Name uses GetDisplayName instead of matching by name, and it is the only extra rule
            // besides the ignores and the self-reference.
            this.CreateMap<CertificateInfo, CertificateInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.IsValid, opt => opt.Ignore())
                .ForMember(m => m.Name, opt => opt.MapFrom(s => s.GetDisplayName()))
                .ForMember(m => m.CertificateVerificationResult, opt => opt.Ignore())
                .ForMember(m => m.CertificateVerificationException, opt => opt.Ignore())
                .ForMember(m => m.CertificateInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            // Uses the same fingerprint reformatting as the key and CA certificate detail maps, so
            // changing one means changing all three.
            this.CreateMap<CertificateInfoViewModel, CertificateDetailViewModel>()
                .ForMember(m => m.Fingerprint, opt => opt.MapFrom(s => s.Fingerprint.Replace(" ", string.Empty).SplitBy(4, " ").ToUpper()));

            this.CreateMap<ReaderInfo, CaCertificateInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.IsValid, opt => opt.Ignore())
                .ForMember(m => m.ReaderInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            this.CreateMap<CardInfo, CaCertificateInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.IsValid, opt => opt.Ignore())
                .ForMember(m => m.CardInfo, opt => opt.MapFrom(srcInfo => srcInfo));

            // CA certificate maps ignore only IsExpanded and IsValid. The verification members
            // ignored for ordinary certificates are not configured here.
            this.CreateMap<CaCertificateInfo, CaCertificateInfoViewModel>()
                .ForMember(m => m.IsExpanded, opt => opt.Ignore())
                .ForMember(m => m.IsValid, opt => opt.Ignore())
                .ForMember(m => m.CaCertificateInfo, opt => opt.MapFrom(srcInfo => srcInfo))
                .ForMember(m => m.Name, opt => opt.MapFrom(s => s.GetDisplayName()));

            this.CreateMap<CaCertificateInfoViewModel, CaCertificateDetailViewModel>()
                .ForMember(m => m.Fingerprint, opt => opt.MapFrom(s => s.Fingerprint.Replace(" ", string.Empty).SplitBy(4, " ").ToUpper()));
        }
    }
}
