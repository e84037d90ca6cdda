/*
 * Records height, cup size and weight for one patient id, keeping the three values as strings.
 */
namespace JalraLio.Model
{
    class BodyMeasurement
    {
        public int measurementId { get; set; }
        public int patientId { get; set; }
        public string height { get; set; }
        public string cupSize { get; set; }
        public string weight { get; set; }
    }
}
