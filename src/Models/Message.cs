/*
 * Wraps a single text message in its msg property.
 */
namespace MellaRa.Models
{


public class Message
{
    public string msg { get; set; }
}
}
