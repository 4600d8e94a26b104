/*
 * Collects error messages in a list with a separate counter. It is reached through the static
 * FlowController._Errors, so all callers share one list. IsError reads the counter, GetErrorList
 * copies the messages, and FlushErrorList resets both.
 */
using System.Collections.Generic;
namespace PowerBoardWT2
{
    class Errors
    {
        private List<string> _lListOfErrors;
        internal int _iNumberOfErrors;

        internal List<string> ListOfErrors
        {
            set { _lListOfErrors = value; }
            get { return _lListOfErrors; }
        }

        internal int NumberOfErrors
        {
            set { _iNumberOfErrors = value; }
            get { return _iNumberOfErrors; }
        }

        internal Errors()
        {
            NumberOfErrors = 0;
            ListOfErrors = new List<string>();
        }

        internal void AddToList(string errorMsg)
        {
            ListOfErrors.Add(errorMsg);
            NumberOfErrors++;
        }

        internal string PrintErrorList()
        {
            string _OneString = "";
            for (int i = 0; i < ListOfErrors.Count; i++)
            {
                _OneString = _OneString + ListOfErrors[i] + "\n";
            }
            return _OneString;
        }

        /// <summary>
        /// Decided by the counter, not by the list's Count; AddToList and FlushErrorList keep the
        /// two in step.
        /// </summary>
        internal bool IsError()
        {
            if (NumberOfErrors == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        internal string[] GetErrorList()
        {
            string[] _tmpStrArr = new string[ListOfErrors.Count];
            for (int i = 0; i < ListOfErrors.Count; i++)
            {
                _tmpStrArr[i] = ListOfErrors[i];
            }
            // An empty list yields a one-element array holding a placeholder message, so callers
            // never receive an empty array.
            if (_tmpStrArr.Length == 0) { _tmpStrArr = new string[] { "There are no errors" }; }
            return _tmpStrArr;
        }

        internal void FlushErrorList()
        {
            ListOfErrors = new List<string>();
            NumberOfErrors = 0;
        }
    }
}
