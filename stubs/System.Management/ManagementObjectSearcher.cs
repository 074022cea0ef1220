// Stand-in for WMI (System.Management) used off Windows; see README.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Answers every query with the Win32_PnPEntity rows of the device table, whatever the scope
    /// and query say.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string scope, string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(PnpEntities.Read().Select(PnpEntities.ToObject));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The rows of one query; here they hold nothing to release.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementBaseObject>, IDisposable
    {
        public ManagementObjectCollection(IEnumerable<ManagementBaseObject> rows) : base(rows)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The device table: the file named by PNP_ENTITIES, else pnp_entities.txt in the current
    /// directory; one entity a line, DeviceID, a tab, PNPDeviceID. No file means no entities.
    /// </summary>
    internal static class PnpEntities
    {
        public static List<(string DeviceId, string PnpDeviceId)> Read()
        {
            var path = Environment.GetEnvironmentVariable("PNP_ENTITIES") ?? "pnp_entities.txt";
            if (!File.Exists(path))
            {
                return new List<(string, string)>();
            }

            return File.ReadAllLines(path)
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => line.Split('\t'))
                .Select(fields => (fields[0], fields.Length > 1 ? fields[1] : null))
                .ToList();
        }

        public static ManagementObject ToObject((string DeviceId, string PnpDeviceId) entity)
        {
            return new ManagementObject(new Dictionary<string, object>
            {
                ["DeviceID"] = entity.DeviceId,
                ["PNPDeviceID"] = entity.PnpDeviceId,
            });
        }
    }
}
