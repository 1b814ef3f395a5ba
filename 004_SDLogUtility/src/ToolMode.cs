/*
 * Four named modes, numbered from zero, starting with Prompt.
 */
namespace SDLogUtility
{
    public enum ToolMode
    {
        Prompt = 0,
        ECU,
        ZRaw,
        SDCard
    };
}
