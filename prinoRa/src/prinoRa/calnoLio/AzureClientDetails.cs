/*
 * Holds the client secret, read by property name from the downloaded JSON file.
 */
namespace prinoRa.calnoLio
{
    class AzureClientDetails
    {
        public string clientSecret { get; set; }
    }
}
