/*
 * Console harness that drives a LaminatePatternControl through its ILaminatePatternControl
 * interface. Main picks a mode from the argument count. With no arguments it runs an interactive
 * command loop. With four or six arguments it builds the control from file and size pairs,
 * requests one pattern, and blocks until a status callback reports AllDownloaded or the wait times
 * out. An Init overload must run first, because it fills the fields that every later call and Stop
 * rely on. The m_AllDone flag links the status handler to the polling wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Velneto.RetailPlatform.LaminatePatternDownloader;

namespace LPDTest
{
    class Test
    {
        /// <summary>
        /// Returns 0 on success, and 1 when the argument count is not 0, 4 or 6 or when the
        /// download wait times out.
        /// </summary>
        static int Main(string[] args)
        {
            int nResult = 0;

            Test theTest = new Test();

            if (args.Length == 0)
            {
                if (theTest.Init())
                {
                    theTest.Run();
                }

                theTest.Stop();

            }
            else if (args.Length == 4)
            {
                // With four arguments, the third file and size pair falls back to the empty-string
                // defaults of Init.
                if (theTest.Init(args[0], args[1], args[2], args[3]))
                {
                    // The pattern name is fixed, so only the constructor arguments vary between
                    // runs.
                    theTest.LoadPattern("Whatever");

                    if (!theTest.WaitForAllDone())
                    {
                        nResult = 1;
                    }
                }

                theTest.Stop();

            }
            else if (args.Length == 6)
            {
                if (theTest.Init(args[0], args[1], args[2], args[3], args[4], args[5]))
                {
                    theTest.LoadPattern("Whatever");

                    if (!theTest.WaitForAllDone())
                    {
                        nResult = 1;
                    }
                }

                theTest.Stop();

            }
            else
            {
                nResult = 1;
            }

            return nResult;
        }

        public bool Init()
        {
            m_Lpc = new LaminatePatternControl();
            // m_iLpc and m_iDispose refer to the same instance as m_Lpc, so Stop's Dispose
            // releases the object used for all calls.
            m_iLpc = m_Lpc;
            m_iDispose = m_Lpc;

            m_iLpc.Printer = PrinterType.Writer;

            // The handler is subscribed here so it is in place before any pattern is requested.
            m_Devent = new LaminatePatternStatus_D(LaminatePatternStatus);
            m_iLpc.LaminatePatternStatus_E += m_Devent;

            return true;
        }

        /// <summary>
        /// Polls m_AllDone once per second. The counter starts at 900 and must drop below zero, so
        /// a false result comes after 901 sleeps, roughly fifteen minutes.
        /// </summary>
        public bool WaitForAllDone()
        {
            bool bRet = true;

            // wait up to 15 minutes
            int nTimeout = 60 * 15;

            while (!m_AllDone)
            {
                Thread.Sleep(1000);  // 1 second

                nTimeout -= 1;
                if (nTimeout < 0)
                {
                    // timeout, ends badly
                    bRet = false;
                    break;
                }
            }

            return bRet;
        }


        public bool Init(string file1, string file1size, string file2, string file2size, string file3="", string file3size ="")
        {
            m_Lpc = new LaminatePatternControl(file1, file1size, file2, file2size, file3, file3size);
            m_iLpc = m_Lpc;
            m_iDispose = m_Lpc;

            m_iLpc.Printer = PrinterType.Writer;

            m_Devent = new LaminatePatternStatus_D(LaminatePatternStatus);
            m_iLpc.LaminatePatternStatus_E += m_Devent;

            return true;
        }

        /// <summary>
        /// Receives every status event and logs it. Only AllDownloaded sets m_AllDone, which ends
        /// the loop in WaitForAllDone.
        /// </summary>
        public void LaminatePatternStatus(string printer, DownloadStatus dls, string pattern, string type)
        {
            Console.WriteLine("Printer[" + printer + "] has status = " + dls + " for pattern " + pattern + " of type " + type);
            if (dls == DownloadStatus.AllDownloaded)
            {
                m_AllDone = true;
            }

        }

        /// <summary>
        /// Commands are matched case-insensitively through ToLower. Any exception ends the loop,
        /// including the null-reference error from ToLower when ReadLine returns null at end of
        /// input.
        /// </summary>
        public void Run()
        {
            string strCommand = "";

            bool bDone = false;
            while (!bDone)
            {
                try
                {
                    Console.WriteLine("");
                    Console.WriteLine(" - enter command : ");

                    strCommand = Console.ReadLine();

                    if (strCommand.ToLower() == "e")
                    {
                        bDone = true;
                    } 
                    else if (strCommand.ToLower() == "g")
                    {
                       PrintNames();

                    }
                    else if (strCommand.ToLower() == "s")
                    {
                        SetName();

                    }
                    else if (strCommand.ToLower() == "d")
                    {
                        // The 'd' command asks the control to load its default pattern.
                        m_iLpc.LoadDefaultPattern();

                    }
                    else
                    {
                         Console.WriteLine("unknown command");
                         PrintCommands();
                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine(" exception caught " + e.ToString());
                    bDone = true;
                }
            }

            Console.WriteLine("exit requested");

        }

        public void SetName()
        {
            string strInput = "";

            Console.WriteLine("");
            Console.WriteLine(" - enter pattern name : ");

            strInput = Console.ReadLine();

            m_iLpc.SetLaminateName(strInput);
        }

        public void LoadPattern( string pattern )
        {
            // The flag is cleared before the request, so a completion from an earlier request
            // cannot satisfy the next wait.
            m_AllDone = false;
            m_iLpc.SetLaminateName(pattern);
        }

        public void PrintNames()
        {
            Console.WriteLine("");
            Console.Write("pattern names:   ");

            List<string> patternNames = m_iLpc.GetLaminateNames();
            foreach (string pattern in patternNames)
            {
                // Every name, including the last one, is followed by a comma separator.
                Console.Write(pattern + ", ");
            }

            Console.WriteLine("");
        }

        public void Stop()
        {
            // m_iDispose is null until an Init overload has run, and Main only calls Stop after
            // Init.
            m_iDispose.Dispose();
        }

        private void PrintCommands()
        {
            Console.WriteLine(" 'e' ........ to exit the program.");
            Console.WriteLine(" 'g' ........ to get pattern names for this printer.");
            Console.WriteLine(" 's' ........ to set the pattern name.");
        }

        private LaminatePatternControl m_Lpc;
        private ILaminatePatternControl m_iLpc;
        private System.IDisposable m_iDispose;
        private event LaminatePatternStatus_D m_Devent;
        /// <summary>
        /// Written by LaminatePatternStatus and read by WaitForAllDone.
        /// </summary>
        private bool m_AllDone;
    }
}
