/*
 * Plain data holder pairing an id and name with a robot count.
 */
namespace MellaRa.Pages.Helpers
{
    public class distinctloc
    {
        public int id;
        public string name;
        public int numberOfRobots;
    }
}
