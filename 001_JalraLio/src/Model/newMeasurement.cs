/*
 * Gathers one measurement record: the patient's id, name and group, a nested patient object, ten
 * values from z5 to a200, device date, weight, app name and version, received data, battery level,
 * physical activity, phase angle and a nested body measurement.
 */
namespace JalraLio.Model
{
    class newMeasurement
    {
        /// <summary>
        /// Like measurement below, this reference stays null until assigned, while patientId
        /// defaults to 0.
        /// </summary>
        public NewPatient newPatient { get; set; }
        public int patientId { get; set; }
        public string patientName { get; set; }
        public string groupName { get; set; }
        /// <summary>
        /// The z and a values use the same five suffixes, so each z field has an a counterpart.
        /// </summary>
        public string z5 { get; set; }
        public string z20 { get; set; }
        public string z50 { get; set; }
        public string z100 { get; set; }
        public string z200 { get; set; }
        public string a5 { get; set; }
        public string a20 { get; set; }
        public string a50 { get; set; }
        public string a100 { get; set; }
        public string a200 { get; set; }
        public string deviceDate { get; set; }
        public string weight { get; set; }
        public string appName { get; set; }
        public string appVersion { get; set; }
        public string dataReceived { get; set; }
        public string batteryLevel { get; set; }
        public string physicalActivity { get; set; }
        public string phaseAngle { get; set; }
        public BodyMeasurement measurement { get; set; }

    }
}
