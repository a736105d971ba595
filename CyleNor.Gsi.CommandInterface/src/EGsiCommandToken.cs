/*
 * Token kinds from the lexer, which CGsiParser compares with CurrToken and NextToken to pick each
 * grammar branch.
 */
namespace CyleNor.Gsi.CommandInterface
{
    public enum EGsiCommandToken
    {
        Command,
        Separator,
        WordIndex,
        Function,
        NumberParam,
        Whitespace,
        NoSignificance,
        Terminator
    }
}
