/*
 * Without arguments, loads TestData, passes its array to the native evaluator and prints the OHMS
 * label at the returned index, or the value itself when negative; "-v" prints the native version;
 * other arguments print nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace import_rust_dll_csharp
{
    class Program
    {
        [DllImport("rogowski_coil_eval.dll")]
        public static extern int evaluate_rogowski_data(double[,] data);

        [DllImport("rogowski_coil_eval.dll")]
        public static extern IntPtr get_version();

        static void Main(string[] args)
        {
            // Printed by the catch: stays -99 unless LoadData fails, then holds its negative code.
            int errCode = -99;
            try
            {
                if (0 == args.Length)
                {
                    TestData td = new TestData();
                    if (0 != (errCode = td.LoadData())) { throw new Exception() ; }
                    // Reset so a failure in the native call or the label lookup reports -99, not
                    // 0.
                    errCode = -99;
                    int idx = evaluate_rogowski_data(td.Data);
                    if ( idx >= 0 )
                    {
                        Console.WriteLine("{0}", OHMS.ohms[idx]);
                    }
                    else
                    {
                        Console.WriteLine("{0}", idx);
                    }
                }
                else if (args[0] == "-v")
                {
                    IntPtr result = get_version();
                    int[] ret_ver = new int[3];
                    // Reads three consecutive 32-bit ints as major, minor and patch.
                    Marshal.Copy(result, ret_ver, 0, 3);
                    Console.WriteLine("v{0}.{1}.{2}", ret_ver[0], ret_ver[1], ret_ver[2]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", errCode, ex.ToString());
            }
        }
    }
}
