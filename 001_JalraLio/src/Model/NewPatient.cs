namespace JalraLio.Model
{
    /// <summary>
    /// Patient created together with its first measurement.
    /// </summary>
    class NewPatient
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string birthDate { get; set; }
        public string gender { get; set; }
        public bool athletic { get; set; }
    }
}
