/*
 * Describes a physical activity by string id, name and athletic name.
 */
namespace JalraLio.Model
{
    class PhysicalActivity
    {
        public string id { get; set; }
        public string name { get; set; }
        public string athleticName { get; set; }
    }
}
