/*
 * Plain record for a company entry; every field, including Active, is a string.
 */
namespace MellaRa.Models
{
    public class DbItems
    {
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string Active { get; set; }

    }
}
