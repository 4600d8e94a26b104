/*
 * Sends two commands over two Execute calls, advancing Stage before choosing the command. A
 * sequence at stage 0 sends its first command, and at stage 1 its second, which completes it. A
 * NotQuiet first command flags the sequence for FlowController's non-quiet handling.
 */
namespace PowerBoardWT2
{
     class TwoStepSequence : AbstractSequence
    {
         internal TwoStepSequence(Types.Commands commandOne, Types.Commands commandTwo)
         {
             _eCommandOne = commandOne;
             _eCommandTwo = commandTwo;
         }

         internal override Types.Commands Execute(int iBat)
        {            
            if (_eCommandOne == Types.Commands.NotQuiet)
            {
                _bNonQuietOperation = true;
            }
      
            Stage++;
            return Execute();
        }

        private Types.Commands Execute()
        {
            switch (Stage)
            {              
                case 1:
                    return _eCommandOne;
                case 2:
                    CompletedExecution = true;
                    return _eCommandTwo;
                default:
                    // Past the second stage, the sequence stays complete and sends None.
                    CompletedExecution = true; 
                    return Types.Commands.None;
            }
        }
    }

    
}
