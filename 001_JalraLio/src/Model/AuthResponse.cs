/*
 * Builds a login result from a JSON string by copying a top-level token and the fields of a nested
 * user object into public members.
 */
using Newtonsoft.Json.Linq;

namespace JalraLio.Model
{
    class AuthResponse
    {
        public string token;
        public string email { get; set; }
        public string username { get; set; }
        public string name { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string job { get; set; }
        public string picture { get; set; }

        public AuthResponse(string json)
        {
            // Parse throws on malformed JSON or a non-object root, so construction fails instead
            // of returning a half-filled object.
            JObject joResponse = JObject.Parse(json);

            token = (string)joResponse["token"];
            // A user object must be present, but any key missing inside it leaves that member
            // null.
            var userJson = joResponse["user"];
            email = (string)userJson["email"];
            username = (string)userJson["username"];
            name = (string)userJson["name"];
            firstName = (string)userJson["firstName"];
            lastName = (string)userJson["lastName"];
            job = (string)userJson["job"];
            picture = (string)userJson["picture"];

        }
    }
}
