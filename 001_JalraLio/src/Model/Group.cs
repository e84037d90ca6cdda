/*
 * Carries a single settable group name string and nothing else.
 */
namespace JalraLio.Model
{
    class Group
    {
        public string groupName { get; set; }
    }
}
