/*
 * A three-state corporate client status: No, Yes or Checked.
 */
namespace Taxi.Model.ServerModel
{
    public enum CorpClientStatus
    {
        No,
        Yes,
        Checked
    }
}
