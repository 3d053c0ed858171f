/*
 * Promocode reply whose fields bind by property name, with no key mapping.
 */
namespace Taxi.Model.ServerModel
{
    public class PromocodeResponse
    {
        public int Status { get; set; }

        public string Message { get; set; }
    }
}
