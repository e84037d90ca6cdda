namespace JalraLio.Model
{
    /// <summary>
    /// A patient of the list; FullName is what the list shows and what the measurement screen stores.
    /// </summary>
    class Patient
    {
        public string Id { get; set; }
        public int Count { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string Adress { get; set; }
        public string birthDate { get; set; }

        /// <summary>
        /// "First Last | birthDate"; the part before '|' is the name sent with a measurement.
        /// </summary>
        public string FullName
        {
            get { return FirstName + " " + LastName + " | " + birthDate; }
        }
    }
}
