/*
 * Picks the platform implementation from the runtime: under Mono, the Archos 5 class on a machine
 * named "archos5it" and the generic Linux class elsewhere; on .NET, the Windows class. It can
 * optionally enforce single-instance execution.
 */
using System;
using System.Windows.Forms;
using log4net;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Platform
{
    public class CPlatformFactory
    {
        public static IPlatform CreatePlatform(bool p_EnsureUniqueExecution)
        {
            IPlatform lPlatform = null;
            if (IsMono())
            {
                if (SystemInformation.ComputerName == "archos5it")
                {
                    lPlatform = new CPlatformArchos5();
                }
                else
                {
                    lPlatform = new CPlatformLinux();
                }
            }
            else
            {
                lPlatform = new CPlatformWindowsNet();
            }

            if (p_EnsureUniqueExecution)
            {
                lPlatform.EnsureUniqueExecution();
            }

            return lPlatform;
        }

        private static bool IsMono()
        {
            // Mono is detected by whether the Mono.Runtime type can be loaded.
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
