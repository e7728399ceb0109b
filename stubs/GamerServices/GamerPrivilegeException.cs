// Stands in for Xbox Live's GamerPrivilegeException and MessageBoxIcon.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Thrown when a profile lacks the Live privilege that a Guide call needs.
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
            : base("The signed-in profile is not signed in to Live.")
        {
        }
    }

    public enum MessageBoxIcon
    {
        Error = 1,
    }
}
