/*
 * Single-method contract that produces a TaskActionLogEntry.
 */
namespace Obvilix.Console.SDK
{
    public interface IActionResultConverter
    {
        TaskActionLogEntry Convert();
    }
}
