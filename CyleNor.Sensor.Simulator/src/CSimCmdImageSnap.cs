/*
 * Builds the simulator's reply to the image-level and image-snap commands by loading a stored
 * picture that matches the current ImageResolution and embedding it as Base64 text. Execute picks
 * the reply prefix from Command and, for a snap only, adds crosshair coordinates. It then adds the
 * image data identifier and appends the encoded picture. The three helpers each switch on the same
 * ImageResolution value, so the coordinates, the identifier and the loaded file always describe
 * the same resolution. Normal and ViewFinder are treated identically throughout.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Imaging;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class implements the ImageSnap command.
    /// </summary>
    public class CSimCmdImageSnap : CCmdImageSnap
    {
        /// <summary>
        /// Constructor for CSimCmdImageSnap
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="pParameters">Paremeters for the command</param>
        public CSimCmdImageSnap(string commandStr, ECommand command, List<CToken> pParameters) : base(commandStr, command, pParameters) {}

        #region Methods
        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param>
        /// <returns>The response of the command</returns>
        public override CMessage Execute(StateMachineContext context)
        {
            // Each branch below either assigns the buffer or throws, so it is definitely assigned
            // before the identifier is appended.
            StringBuilder buffer;

            // The image-level reply carries no crosshair coordinates; only the image-snap reply
            // gets them.
            if (Command == ECommand.ImageLevel)
            {
                buffer = new StringBuilder("il: ");
            }
            else if (Command == ECommand.ImageSnap)
            {
                buffer = new StringBuilder("is: ");
                // Coordinates go in before the data identifier, so a snap reply reads prefix,
                // coordinates, identifier and then the picture data.
                AppendCrosshairCoords(ref buffer);
            }
            else
            {
                //this can never happen
                throw new CExceptionCommandInterface(CommandInterface.ID.IdeInvalidCommand, string.Empty, 0);
            }

            // The identifier ends in ":#", and the Base64 payload is appended right after it with
            // no separator.
            AppendImageDataIdentifier(ref buffer);

            // The filename comes from the same ImageResolution switch as the identifier, so the
            // picture matches the advertised resolution.
            string filename = GetImageFilename();
 
            using (Image image = CImageLoader.Load("./images/pics/" , filename))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The picture is re-encoded to JPEG in memory, and its bytes are
                    // Base64-encoded, so the binary image can travel inside a text message.
                    image.Save(memoryStream, ImageFormat.Jpeg);
                    buffer.Append(System.Convert.ToBase64String(memoryStream.ToArray()));
                }
            }

            return new CMessage(buffer.ToString(),string.Empty);
        }

        /// <summary>
        /// Appends the crosshair coordinate to the buffer
        /// </summary>
        /// <param name="sb">StringBuilder used for appending</param>
        private void AppendCrosshairCoords(ref StringBuilder sb)
        {
            Point point = new Point();
            // Each point is half of the matching picture size: 2752x2004 gives 1376,1002, 1280x960
            // gives 640,480, 640x480 gives 320,240 and 320x240 gives 160,120. A resolution matched
            // by no case leaves the Point at its default 0,0.
            switch (ImageResolution)
            {
                case EImageResolution.Mega:
                    {
                        point.X = 1376;
                        point.Y = 1002;
                        break;
                    }
                case EImageResolution.High:
                    {
                        point.X = 640;
                        point.Y = 480;
                        break;
                    }
                case EImageResolution.Normal:
                case EImageResolution.ViewFinder:
                    {
                        point.X = 320;
                        point.Y = 240;
                        break;
                    }
                case EImageResolution.Low:
                    {
                        point.X = 160;
                        point.Y = 120;
                        break;
                    }
            }
            
            // For Mega this appends the XCh identifier, then ":1376 ", then the YCh identifier,
            // then ":1002 ". The trailing space separates the pair from the data identifier that
            // follows.
            sb.Append(Str((byte)EDataIdentifier.XCh));
            sb.Append(":");
            sb.Append(point.X);
            sb.Append(" ");
            sb.Append(Str((byte)EDataIdentifier.YCh));
            sb.Append(":");
            sb.Append(point.Y);
            sb.Append(" ");
        }

        /// <summary>
        /// Returns the filename for the current image
        /// </summary>
        private string GetImageFilename()
        {
            // Normal and ViewFinder share the 640x480 picture, just as they share the crosshair
            // point and the ImgNorm identifier.
            switch (ImageResolution)
            {
                case EImageResolution.Mega:
                    {
                        return "2752x2004.jpg";
                    }
                case EImageResolution.High:
                    {
                        return "1280x960.jpg";;
                    }
                case EImageResolution.Normal:
                case EImageResolution.ViewFinder:
                    {
                        return "640x480.jpg";
                    }
                case EImageResolution.Low:
                    {
                        return "320x240.jpg";
                    }
                default :
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// Appends the Image Data Identifier to the buffer
        /// </summary>
        /// <param name="sb">StringBuilder used for appending</param>
        private void AppendImageDataIdentifier(ref StringBuilder sb)
        {
            // A resolution matched by no case appends nothing here, so the reply then has no ":#"
            // marker before the image data.
            switch (ImageResolution)
            {
                case EImageResolution.Mega:
                    {
                        sb.Append(Str((byte)EDataIdentifier.ImgMega));
                        sb.Append(":#");
                        break;
                    }
                case EImageResolution.High:
                    {
                        sb.Append(Str((byte)EDataIdentifier.ImgHigh));
                        sb.Append(":#");
                        break;
                    }
                case EImageResolution.Normal:
                case EImageResolution.ViewFinder:
                    {
                        sb.Append(Str((byte)EDataIdentifier.ImgNorm));
                        sb.Append(":#");
                        break;
                    }
                case EImageResolution.Low:
                    {
                        sb.Append(Str((byte)EDataIdentifier.ImgLow));
                        sb.Append(":#");
                        break;
                    }
            }
        }
        #endregion//Methods
    }
}
