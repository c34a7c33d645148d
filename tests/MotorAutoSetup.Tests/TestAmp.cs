using Conet.Manager;
using MotorAutoSetup.Model;
using Xunit;

// The tests share the manager singleton and the amplifier link, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotorAutoSetup.Tests
{
    /// <summary>
    /// Connects a fresh simulated amplifier and gives the manager a new ServoAmp, as the manager
    /// itself does after its window closes.
    /// </summary>
    internal static class TestAmp
    {
        public static SimulatedAmplifier Connect()
        {
            AmpConnection.Instance.Amplifier = new SimulatedAmplifier { RunPolls = 2 };
            AmpConnection.Instance.FailNextAnswer = false;
            AmpConnection.Instance.Connect();
            MotorAutoSetupManager.Instance.ServoAmp = new ServoAmp();
            return AmpConnection.Instance.Amplifier;
        }

        public static ServoAmp Amp => MotorAutoSetupManager.Instance.ServoAmp;
    }
}
