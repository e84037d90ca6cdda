/*
 * Holds an email and password pair as two settable strings.
 */
namespace JalraLio.Model
{
    class AuthModel
    {
        public string email { get; set; }
        public string password { get; set; }
    }


}
