using Xunit;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// The tests that touch the stand-in's process-wide state (the registry store, the phone's
    /// messages and run, the sensor device, PhoneApplicationService.State) run one at a time.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }
}
