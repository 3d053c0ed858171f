/*
 * Returns the version and the build identifier as separate strings.
 */
namespace Taxi.Diagnostics
{
	public interface IVersion
	{
		string GetVersion();
        string GetBuild();
	}
}
