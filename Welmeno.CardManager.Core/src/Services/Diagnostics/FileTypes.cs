/*
 * Predicts where the smart-card minidriver and PKCS#11 DLLs should be installed, so that
 * diagnostics can probe them. Four formatters turn an enum member's name into a base file name.
 * The two list builders walk the members of the EOP and ProID enums, and also the proxy enum for
 * PKCS#11. For each member they pick System32, SysWOW64 or Sysnative from the process bitness and
 * from whether SysWOW64 exists, then tag each path as x86 or x64. That directory check is the only
 * disk access here; RegCardsInfoService takes the lists and checks each file's existence, version
 * and signature.
 */
using System.Linq;

namespace Welmeno.CardManager.Services.Diagnostics
{
    public static class FileTypes
    {
        /// <summary>
        /// Formats the member name into the minidriver base name with no directory or extension;
        /// for example a member named eop gives md_eop_cze, and the list builders then append .dll
        /// or 64.dll.
        /// </summary>
        public static string GetMiniDriverEopFileName(EopFileTypeEnum eopFileTypeEnum)
        {
            return string.Format("md_{0}_cze", eopFileTypeEnum);
        }

        /// <summary>
        /// Appends cm to the member name, so kbq gives kbqcm; the minidriver list adds 64.dll for
        /// the x64 copy and .dll for the x86 copy.
        /// </summary>
        public static string GetMiniDriverProIdFileName(ProIdFileTypeEnum proIdFileTypeEnum)
        {
            return string.Format("{0}cm", proIdFileTypeEnum);
        }

        /// <summary>
        /// Appends czep11 to the member name, so eop2v1 gives eop2v1czep11; PKCS#11 names never get
        /// a 64 suffix, so their x86 and x64 copies differ only by directory.
        /// </summary>
        public static string GetPkcs11EopFileName(EopFileTypeEnum eopFileTypeEnum)
        {
            return string.Format("{0}czep11", eopFileTypeEnum);
        }

        /// <summary>
        /// Appends cm11 to the member name, so kbq gives kbqcm11.
        /// </summary>
        public static string GetPkcs11ProIdFileName(ProIdFileTypeEnum proIdFileTypeEnum)
        {
            return string.Format("{0}cm11", proIdFileTypeEnum);
        }

        /// <summary>
        /// Appends pkcs11 to the member name, so mo gives mopkcs11.
        /// </summary>
        public static string GetPkcs11ProxyFileName(ProxyFileTypeEnum proxyFileTypeEnum)
        {
            return string.Format("{0}pkcs11", proxyFileTypeEnum);
        }

        /// <summary>
        /// Returns one or two entries per enum member, in enum order, with all EOP entries first
        /// and then the ProID entries; the files themselves are not checked here.
        /// </summary>
        public static System.Collections.Generic.IList<FileInfo> GetMiniDriverFiles()
        {
            var files = new System.Collections.Generic.List<FileInfo>();

            // Enum.GetValues returns every defined member, so adding a member to EopFileTypeEnum
            // adds its DLL to this list with no further change.
            var eopFileTypeEnums = System.Enum.GetValues(typeof(EopFileTypeEnum)).Cast<EopFileTypeEnum>();
            foreach (var eopFileTypeEnum in eopFileTypeEnums)
            {
                // Jedná se o x64 systém asi
                if (System.IntPtr.Size == 8)
                {
                    // IntPtr.Size is 8 only in a 64-bit process, where System32 holds the 64-bit
                    // DLL with the 64 suffix; for eop2v1 this yields
                    // c:\Windows\System32\md_eop2v1_cze64.dll tagged x64.
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}64.dll", DirectorySystem32, GetMiniDriverEopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });
                    // The 32-bit copy of the same driver is expected in SysWOW64 without the
                    // suffix, for example c:\Windows\SysWOW64\md_eop2v1_cze.dll tagged x86.
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysWOW64, GetMiniDriverEopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
                else if (System.IO.Directory.Exists(DirectorySysWOW64))
                {
                    // This branch is reached by a 32-bit process on 64-bit Windows, where SysWOW64
                    // exists and Windows redirects System32 to the 32-bit folder, so this path is
                    // tagged x86.
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetMiniDriverEopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                    // Emulace 32 bit, existuje soubor x64
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}64.dll", DirectorySysnative, GetMiniDriverEopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });

                }
                else
                {
                    // If SysWOW64 is absent the system is treated as 32-bit Windows, so each
                    // member contributes a single x86 entry in System32.
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetMiniDriverEopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
            }

            var proIdFileTypeEnums = System.Enum.GetValues(typeof(ProIdFileTypeEnum)).Cast<ProIdFileTypeEnum>();
            foreach (var proIdFileTypeEnum in proIdFileTypeEnums)
            {
                // The kb member is left out of the minidriver list, although
                // GetMiniDriverIsSupported in RegCardsInfoService still accepts names that start
                // with kbcm.
                if (proIdFileTypeEnum == ProIdFileTypeEnum.kb)
                    continue;

                // Jedná se o x64 systém asi
                if (System.IntPtr.Size == 8)
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}64.dll", DirectorySystem32, GetMiniDriverProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysWOW64, GetMiniDriverProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
                else if (System.IO.Directory.Exists(DirectorySysWOW64))
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetMiniDriverProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                    // Emulace 32 bit, existuje soubor x64
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}64.dll", DirectorySysnative, GetMiniDriverProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });

                }
                else
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetMiniDriverProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
            }

            return files;
        }

        /// <summary>
        /// Builds the PKCS#11 list with the same three-way choice of directories as
        /// GetMiniDriverFiles, but over the EOP, ProID and proxy enums in that order, with kb
        /// included and no 64 suffix on any name.
        /// </summary>
        public static System.Collections.Generic.IList<FileInfo> Pkcs11Files()
        {
            var files = new System.Collections.Generic.List<FileInfo>();

            var eopFileTypeEnums = System.Enum.GetValues(typeof(EopFileTypeEnum)).Cast<EopFileTypeEnum>().ToList();
            foreach (var eopFileTypeEnum in eopFileTypeEnums)
            {
                // Jedná se o x64 systém asi
                if (System.IntPtr.Size == 8)
                {
                    // In a 64-bit process, eop gives c:\Windows\System32\eopczep11.dll as x64 and
                    // c:\Windows\SysWOW64\eopczep11.dll as x86, so both entries share one file
                    // name.
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11EopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysWOW64, GetPkcs11EopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
                else if (System.IO.Directory.Exists(DirectorySysWOW64))
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11EopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                    // Emulace 32 bit, existuje soubor x64
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysnative, GetPkcs11EopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });

                }
                else
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11EopFileName(eopFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
            }

            // Every ProID member is listed here, kb included, unlike the minidriver list.
            var proIdFileTypeEnums = System.Enum.GetValues(typeof(ProIdFileTypeEnum)).Cast<ProIdFileTypeEnum>().ToList();
            foreach (var proIdFileTypeEnum in proIdFileTypeEnums)
            {
                // Jedná se o x64 systém asi
                if (System.IntPtr.Size == 8)
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11ProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysWOW64, GetPkcs11ProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
                else if (System.IO.Directory.Exists(DirectorySysWOW64))
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11ProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                    // Emulace 32 bit, existuje soubor x64
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysnative, GetPkcs11ProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });

                }
                else
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11ProIdFileName(proIdFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
            }

            // Proxy DLLs follow the same directory rules; for example mo gives mopkcs11.dll.
            var proxyFileTypeEnums = System.Enum.GetValues(typeof(ProxyFileTypeEnum)).Cast<ProxyFileTypeEnum>().ToList();
            foreach (var proxyFileTypeEnum in proxyFileTypeEnums)
            {
                // Jedná se o x64 systém asi
                if (System.IntPtr.Size == 8)
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11ProxyFileName(proxyFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysWOW64, GetPkcs11ProxyFileName(proxyFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
                else if (System.IO.Directory.Exists(DirectorySysWOW64))
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11ProxyFileName(proxyFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                    // Emulace 32 bit, existuje soubor x64
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySysnative, GetPkcs11ProxyFileName(proxyFileTypeEnum)),
                        Bits = BitsEnum.x64
                    });

                }
                else
                {
                    files.Add(new FileInfo
                    {
                        Name = string.Format("{0}{1}.dll", DirectorySystem32, GetPkcs11ProxyFileName(proxyFileTypeEnum)),
                        Bits = BitsEnum.x86
                    });
                }
            }

            return files;
        }
        /// <summary>
        /// These are public, non-readonly fields with a fixed drive letter, and both list builders
        /// read them on every call, so assigning a new value changes every list built after that.
        /// </summary>
        public static string DirectorySystem32 = @"c:\Windows\System32\";
        public static string DirectorySysWOW64 = @"c:\Windows\SysWOW64\";
        /// <summary>
        /// Sysnative is the alias a 32-bit process on 64-bit Windows uses to reach the real
        /// System32 past the file system redirector; it is used only in the branch where SysWOW64
        /// exists.
        /// </summary>
        public static string DirectorySysnative = @"c:\Windows\Sysnative\";
    }
}
