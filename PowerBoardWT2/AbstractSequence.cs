/*
 * Base for command sequences: a subclass's Execute returns a command for a battery, while Stage
 * and CompletedExecution hold progress that callers read and write. _iBatPrepared is static, so
 * every instance of every subclass shares it.
 */
namespace PowerBoardWT2
{
    abstract class AbstractSequence
    {
        private bool _bCompleteExecution = false;
        private int _iStage = 0;
    
        protected Types.Commands _eCommandOne;
        protected Types.Commands _eCommandTwo;
        protected Types.Commands _eCommandThree;
        protected static int _iBatPrepared;
        internal bool _bNonQuietOperation;

        internal abstract Types.Commands Execute(int iBat);

        internal bool CompletedExecution
        {
            get { return _bCompleteExecution; }
            set { _bCompleteExecution = value; }
        }

        internal int Stage
        {
            get { return _iStage; }
            set { _iStage = value; }
        }

    }
}
