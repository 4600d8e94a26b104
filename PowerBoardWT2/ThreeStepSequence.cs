/*
 * Runs a prepare-battery, prepare-read and read-status command triple, one command per Execute
 * call. Stage advances only while the battery recorded by the prepare step equals the requested
 * one.
 */
namespace PowerBoardWT2
{
       class ThreeStepSequence : AbstractSequence
    {
        internal ThreeStepSequence(Types.Commands commandOne,Types.Commands commandTwo, Types.Commands commandThree)
        {
            _eCommandOne = commandOne;
            _eCommandTwo = commandTwo;
            _eCommandThree = commandThree;
        }

        internal override Types.Commands Execute(int iBat)
        {            
            // Example with (PrepareBatOne, PrepareReadCurrent, ReadStatus) and iBat 1, when
            // battery 1 is not yet recorded: stage 0 sends PrepareBatOne and records 1. The next
            // two calls advance to stages 1 and 2, sending PrepareReadCurrent and then ReadStatus,
            // which marks completion.
            if (_iBatPrepared == iBat)
            {//If the correct bat is prepared, that step can be skipped
                Stage++;
            }
            return Execute();
        }

        private Types.Commands Execute()
        {
            switch (Stage)
            {
                case 0:
                    if (_eCommandOne == Types.Commands.PrepareBatOne)
                    {
                        _iBatPrepared = 1;
                    }
                    else if (_eCommandOne == Types.Commands.PrepareBatTwo)
                    {
                        _iBatPrepared = 2;
                    }

                    return _eCommandOne;
                case 1:
                    return _eCommandTwo;
                case 2:
                    CompletedExecution = true;
                    return _eCommandThree;
                default:
                    return Types.Commands.None;
            }
        }

       

        
    }

}
