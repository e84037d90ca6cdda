/*
 * Pairs an email address with a locale string, both settable properties.
 */
namespace JalraLio.Model
{
    class ResetPassword
    {
        public string locale { get; set; }
        public string email { get; set; }
    }
}
