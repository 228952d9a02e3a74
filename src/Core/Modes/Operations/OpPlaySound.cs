/*
 * Operation that plays the named sound through the audio service when it begins and completes at
 * once. While listed, it reports that movement and rotation input are blocked.
 */
namespace BELRIRA.Core.Modes.Operations
{
    class OpPlaySound : AOperation
    {
        private readonly string _Name;

        internal override bool BlockInputMove { get { return true; } }
        internal override bool BlockInputRotate { get { return true; } }

        public OpPlaySound(string name)
        {
            _Name = name;
        }

        protected override void OnBegin()
        {
            PlaySound(_Name);
            Complete();
        }
    }
}
