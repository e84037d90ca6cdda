/*
 * Names a device together with its address and port, both strings.
 */
namespace JalraLio.Model
{
    class Com
    {
        public string Name { get; set; }
        public string DeviceAdrr { get; set; }
        public string DevicePort { get; set; }

    }
}
