namespace PowerBoardWT2
{
    /// <summary>
    /// This is typically used when reading values that doesnt need any special command.
    /// No setup commands are needed. It is quiet.
    /// </summary>
    class OneStepSequence : AbstractSequence
    {
        internal OneStepSequence(Types.Commands command)
        {
            _eCommandOne = command;
        }       

        /// <summary>
        /// Completes on the first call and ignores iBat, so Request sends exactly one command.
        /// </summary>
        internal override Types.Commands Execute(int iBat)
        {
            CompletedExecution = true;
            Stage++;
            return _eCommandOne;
        }
        
    }//class OneStepSequence
}
