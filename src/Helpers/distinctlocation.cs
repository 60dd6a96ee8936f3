/*
 * Plain data holder pairing an id and name with a robot count.
 */
namespace MellaRa.Helpers
{
    public class distinctlocation
    {
            public int id;
            public string name;
            public int numberOfRobots;
    }
}
