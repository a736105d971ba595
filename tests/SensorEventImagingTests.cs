/*
 * Checks two sensor-side conversions: the event interpreter turns text event messages into typed
 * event objects, and the image converter turns a bitmap into a byte array. Each test builds its
 * own input without a sensor or shared state and asserts on the result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CyleNor.Core.Communication;
using CyleNor.Core.Imaging;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;
using Xunit;

namespace CyleNor.Tests
{
    public class SensorEventImagingTests
    {
        [Fact]
        public void MotorStoppedEventIsParsedWithAxisAndErrorCode()
        {
            var interpreter = new CEventInterpreter(LogManager.GetLogger("test"));

            // A vertical-axis stop that carries an error code must give axis Vertical, code 2152
            // and IsError true.
            var stopped = (CSensorEventMotorStopped)interpreter.Translate(new CMessage("EvPos: V @E2152", "event"));
            Assert.Equal(EEvent.MotorStopped, stopped.EventType);
            Assert.Equal(EPositionAxis.Vertical, stopped.Axis);
            Assert.Equal(2152, stopped.ErrorCode);
            Assert.True(stopped.IsError());

            // With no error code the same event type reports no error.
            var ok = (CSensorEventMotorStopped)interpreter.Translate(new CMessage("EvPos: H !", "event"));
            Assert.Equal(EPositionAxis.Horizontal, ok.Axis);
            Assert.False(ok.IsError());

            // A set system message must be read back as the OffLevel warning.
            var message = (CSensorEventSystemMessage)interpreter.Translate(new CMessage("EvMsg: sW 1", "event"));
            Assert.True(message.MessageSet);
            Assert.Equal(ESystemWarning.OffLevel, message.GetSystemWarning());
        }

        [Fact]
        public void ImageIsConvertedToJpegBytesOnly()
        {
            using (var bitmap = new Bitmap(32, 24))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                }

                byte[] jpeg = CImageConverter.ImageToByteArr(bitmap, ImageFormat.Jpeg);
                // JPEG data starts with the start-of-image marker FF D8, and decoding it must give
                // back the 32 x 24 size.
                Assert.Equal(0xFF, jpeg[0]);
                Assert.Equal(0xD8, jpeg[1]);
                using (var decoded = Image.FromStream(new MemoryStream(jpeg)))
                {
                    Assert.Equal(new Size(32, 24), decoded.Size);
                }

                // PNG gives null instead of bytes.
                Assert.Null(CImageConverter.ImageToByteArr(bitmap, ImageFormat.Png));
            }
        }
    }
}
