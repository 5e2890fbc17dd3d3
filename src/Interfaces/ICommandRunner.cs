/*
 * Runs either every command or a single command chosen by name.
 */
namespace TELTAFEN.Interfaces
{
    interface ICommandRunner
    {
        void RunAll();

        void Run(string nameCommand);

    }
}
