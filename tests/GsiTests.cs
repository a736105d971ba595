/*
 * Parses GSI request lines and formats GSI responses without a serial line or a sensor. Each test
 * turns one line into a command through a fresh parser and checks its kind and fields, or builds a
 * response and checks its GSI16 text. A malformed line is not thrown as an error: it comes back as
 * a CGsiCommandInvalid that carries a CExceptionGsiCommandInterface whose ExceptionID names the
 * failure.
 */
using System;
using CyleNor.Core.Tools;
using CyleNor.Gsi.CommandInterface;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// GSI protocol of the serial command interface (CyleNor.Gsi.CommandInterface): request lines parsed into commands,
    /// responses formatted as GSI16 words, malformed lines answered with the invalid command warning.
    /// </summary>
    public class GsiTests
    {
        /// <summary>
        /// A new CGsiParser for every line, so no parser state is carried from one request to the
        /// next.
        /// </summary>
        private static CGsiCommand Parse(string p_Line)
        {
            return new CGsiParser().GetCommand(p_Line);
        }

        [Fact]
        public void RequestsAreParsedIntoTheirCommandWithFunctionWordIndexesAndValue()
        {
            CGsiCommand l_Command = Parse("GET/I/WI21/WI22/WI31");
            Assert.Equal(EGsiCommand.Get, l_Command.Kind);
            CGsiCommandGet l_Get = Assert.IsType<CGsiCommandGet>(l_Command);
            Assert.Equal(EGsiFunctionKind.Immediate, l_Get.FunctionKind);
            Assert.Equal(new[] { EGsiWordIndex.HorizontalAngle, EGsiWordIndex.VerticalAngle, EGsiWordIndex.SlopeDistance }, l_Get.Specs);

            // SET takes one word index and an integer value: 41 is DistanceUnit, set to 1.
            CGsiCommandSet l_Set = Assert.IsType<CGsiCommandSet>(Parse("SET/41/1"));
            Assert.Equal(EGsiWordIndex.DistanceUnit, l_Set.Spec);
            Assert.Equal(1, l_Set.Value);

            // CONF takes only a word index; 70 parses to the member spelled Rs232Baudate.
            CGsiCommandConf l_Conf = Assert.IsType<CGsiCommandConf>(Parse("CONF/70"));
            Assert.Equal(EGsiWordIndex.Rs232Baudate, l_Conf.Spec);

            // the power commands are single letters
            Assert.Equal(EGsiCommand.PowerOn, Parse("a").Kind);
            Assert.Equal(EGsiCommand.PowerOnSilent, Parse("x").Kind);
            Assert.Equal(EGsiCommand.PowerOff, Parse("b").Kind);
            Assert.Equal(EGsiCommand.Cface, Parse("CFACE").Kind);
        }

        [Fact]
        public void PutWordIsReadWithItsUnitAndSign()
        {
            // WI21, three positions without significance, unit 2 = gon, 100.00000 gon
            CGsiCommandPut l_Angle = Assert.IsType<CGsiCommandPut>(Parse("PUT/21...2+10000000"));
            Assert.Equal(EGsiWordIndex.HorizontalAngle, l_Angle.Spec);
            // Unit 2 reads the digits with five implied decimals, 10000000 -> 100.00000 gon, which
            // is a quarter turn, PI/2 rad.
            Assert.Equal(Math.PI / 2.0, l_Angle.Value, 9);

            // WI84, unit 0 = metre with the value in mm, negative sign
            CGsiCommandPut l_Easting = Assert.IsType<CGsiCommandPut>(Parse("PUT/84...0-1500"));
            Assert.Equal(EGsiWordIndex.StationEasting, l_Easting.Spec);
            // Unit 0 reads the digits as millimetres: -1500 -> -1.5 m, with the sign taken from
            // the word.
            Assert.Equal(-1.5, l_Easting.Value, 9);
        }

        [Fact]
        public void MalformedLinesBecomeInvalidCommandsWithTheirErrorId()
        {
            // The letter Z is not a known function kind, so the whole line becomes Invalid, not a
            // GET.
            CGsiCommandInvalid l_UnknownFunction = Assert.IsType<CGsiCommandInvalid>(Parse("GET/Z/WI21"));
            Assert.Equal(EGsiCommand.Invalid, l_UnknownFunction.Kind);
            Assert.Equal(ID.IdeInvalidFunction, Assert.IsType<CExceptionGsiCommandInterface>(l_UnknownFunction.Exception).ExceptionID);

            CGsiCommandInvalid l_UnknownCommand = Assert.IsType<CGsiCommandInvalid>(Parse("FOO/41"));
            Assert.Equal(ID.IdeCommandUnsupported, Assert.IsType<CExceptionGsiCommandInterface>(l_UnknownCommand.Exception).ExceptionID);

            // A single stray character after a valid word is enough to fail the line with a
            // lexical error.
            CGsiCommandInvalid l_BadCharacter = Assert.IsType<CGsiCommandInvalid>(Parse("GET/I/WI21#"));
            Assert.Equal(ID.IdeLexicalError, Assert.IsType<CExceptionGsiCommandInterface>(l_BadCharacter.Exception).ExceptionID);

            // The invalid command warning is formatted as @W plus its code, not as a * block of
            // words.
            Assert.Equal("@W127", CGsiResponse.CreateInvalidCommandWarning(l_BadCharacter).ToGSI(EGsiFormat.GSI16));
        }

        [Fact]
        public void ResponsesAreFormattedAsGsiWords()
        {
            CGsiCommand l_Get = Parse("GET/I/WI11/WI13");
            CPair<object, EGsiInputMode>[] l_Values =
            {
                new CPair<object, EGsiInputMode>(42, EGsiInputMode.Undefined),
                new CPair<object, EGsiInputMode>("3DDISTO", EGsiInputMode.Undefined)
            };
            // With input mode Undefined the four info positions are dots; 42 is right-aligned and
            // zero-padded to 16 digits, and a text value is padded the same way.
            CGsiResponseGet l_GetResponse = new CGsiResponseGet(l_Values, false, l_Get);
            // '*' block start, WI, four info positions, sign, 16 digits, blank
            Assert.Equal("*11....+0000000000000042 13....+0000000003DDISTO ", l_GetResponse.ToGSI(EGsiFormat.GSI16));
        }
    }
}
