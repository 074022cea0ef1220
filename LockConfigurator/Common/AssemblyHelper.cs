/*
 * Reads descriptive metadata from assembly-level attributes of the entry assembly, or of the
 * executing assembly when there is no entry assembly. Each property looks the attribute up again
 * on every access. Title and company throw when their attribute is missing, while product and
 * version fall back to the assembly name and its numeric version.
 */
using System;
using System.Linq;
using System.Reflection;
using LockConfigurator.Properties;

namespace LockConfigurator.Common
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// Resolved once, when the type is first used; GetEntryAssembly can return null, for
        /// example when entered from unmanaged code, hence the fallback.
        /// </summary>
        private static readonly Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public static string Application
        {
            get
            {
                AssemblyTitleAttribute? attr = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)
                        .FirstOrDefault() as AssemblyTitleAttribute;

                // A missing title attribute raises NullReferenceException with the resource
                // message instead of returning null.
                return attr?.Title ?? throw new NullReferenceException(Resources.AssemblyTitleNotFound);
            }
        }

        public static string Company
        {
            get
            {
                AssemblyCompanyAttribute? attr = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)
                    .FirstOrDefault() as AssemblyCompanyAttribute;

                return attr?.Company ?? throw new NullReferenceException(Resources.AssemblyCompanyNotFound);
            }
        }

        public static string Product
        {
            get
            {
                AssemblyProductAttribute? attr = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)
                    .FirstOrDefault() as AssemblyProductAttribute;

                return attr?.Product ?? assembly.GetName().Name.ToString();
            }
        }

        public static string Version
        {
            get
            {
                AssemblyInformationalVersionAttribute? attr = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                    .FirstOrDefault() as AssemblyInformationalVersionAttribute;

                return attr?.InformationalVersion ?? assembly.GetName().Version.ToString();
            }
        }
    }
}
