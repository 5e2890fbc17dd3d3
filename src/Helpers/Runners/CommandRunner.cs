/*
 * Declares an empty internal class that has no fields or members.
 */
namespace TELTAFEN.Helpers.Runners
{
	internal class CommandRunner
	{
    }
}
