// Stand-in for WMI (System.Management) used off Windows; see README.
namespace System.Management
{
    public class WqlEventQuery
    {
        public string QueryString { get; }

        public WqlEventQuery(string queryString)
        {
            QueryString = queryString;
        }
    }
}
