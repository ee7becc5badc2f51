/*
 * Single-method contract that produces TaskActionData.
 */
namespace Obvilix.Console.SDK
{
    public interface IActionParametersConverter
    {
        TaskActionData Convert();
    }
}
