#region Using Directives

using System;

#endregion

namespace torneTec.Common.ManagedAbstractionLayer.RegistryEmulator
{
    #region enum RegistryHKey

    /// <summary>
    /// Simulates the Microsoft.Win32.RegistryHive-Enum used at the original 
    /// <c>Microsft.Win32.RegistryKey</c>-constructor.
    /// </summary>
    public enum RegistryHKey
    {
        /// <summary>
        /// The numbering is local to this enum and differs from Microsoft.Win32.RegistryHive, so
        /// values must not be cast between the two.
        /// </summary>
        LocalMachine = 0,
        ClassesRoot = 1,
        CurrentUser = 2,
        Users = 3,
        CurrentConfig = 4
    }

    #endregion

    /// <summary>
    /// See original <c>Microsoft.Win32.RegistryValueKind</c> on <c>https://msdn.microsoft.com/de-de/library/microsoft.win32.registryvaluekind(v=vs.110).aspx</c>
    /// </summary>
    /// 
    #region enum RegistryValueKind

    public enum RegistryValueKind
    {
        /// <summary>
        /// These numbers are the same as in Microsoft.Win32.RegistryValueKind.
        /// </summary>
        String = 1,
        Binary = 3,
        Dword = 4,
        MultiString = 7
    }

    #endregion
}
