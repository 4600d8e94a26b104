/*
 * Fills a six-row array from one .rgs file per OHMS label in a data folder beside the executable,
 * taking each line's third space-separated field as the next column. Column count comes from the
 * first label's file; failures return negative codes instead of throwing.
 */
using System;
using System.IO;
using System.Globalization;

namespace import_rust_dll_csharp
{
    class TestData
    {
        private readonly string ending = ".rgs";
        public double[,] Data { get; set; }

        public int LoadData()
        {
            int result = 0;
            int n = GetNumberOfGates();
            if (n < 0)
            {
                return n;
            }
            // Example: 100 lines in the first file gives a 6-by-100 array; shorter files leave
            // trailing zeros.
            this.Data = new double[OHMS.ohms.Length, n];

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data") + Path.DirectorySeparatorChar;
            for (int i = 0; i < OHMS.ohms.Length; i++)
            {
                string file = path + OHMS.ohms[i] + ending;
                if (0 != (result = FromRgsFile(file, i)))
                {
                    // Stops at the first failing file; earlier rows stay filled.
                    return result;
                }
            }

            return result;
        }

        private int GetNumberOfGates()
        {
            try
            {
                return File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data") + Path.DirectorySeparatorChar + OHMS.ohms[0] + ending).Length;
            }
            catch
            {
                return -5;
            }
        }

        private int FromRgsFile(string path, int index)
        {
            string[] lines = null;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch
            {
                return -3;
            }

            try
            {
                int count = 0;
                foreach (string line in lines)
                {
                    string[] cols = line.Split(' ');
                    // Fields split on single spaces, so repeated spaces shift columns; a missing
                    // or unparsable field, or more lines than the first file, gives -4.
                    this.Data[index, count] = double.Parse(cols[2], CultureInfo.InvariantCulture);
                    count++;
                }
            }
            catch
            {
                return -4;
            }
            return 0;
        }
    }
}
