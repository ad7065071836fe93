namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Maps one object onto a new or an existing object of another type.
    /// </summary>
    public interface IObjectMappingService
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}
