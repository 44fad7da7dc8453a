/*
 * Checks that an opened VROAWrapper turns LinkApi's static callbacks into its own events: each
 * handler's return value or captured argument is asserted after the link calls it. SaveResults
 * throws until Open succeeds.
 */
using System;
using Modules.VROA.VROAWrapper;
using VROALink;
using Xunit;

namespace Modules.VROA.VROAWrapper.Tests
{
    public class VROAWrapperTests
    {
        [Fact]
        public unsafe void OpenLinkRoutesTheControllerCallbacksToTheWrapper()
        {
            using (var wrapper = new VROAWrapper())
            {
                Assert.Throws<Exception>(() => wrapper.SaveResults());
                Assert.True(wrapper.Open(IntPtr.Zero, 39063));
                wrapper.SaveResults();

                int frequency = 0;
                int[] right = null;
                string log = null;
                // OnEnterTest is expected to return 1, which this handler gives only for
                // DEVICE_PRESS_GO.
                wrapper.VROAEvent += (e, param) => e == VROAEventType.DEVICE_PRESS_GO ? 1 : 0;
                wrapper.VROAPresentStimulus += (type, ear, f, level, ms) => frequency = f;
                wrapper.VROASaveResults += (l, r, text) => { right = r; log = text; };
                wrapper.MaxTestLevels = new[] { 80, 90, 100, 100, 100, 100, 95, 70 };

                // The controller application, as the link would call it.
                Assert.Equal(1, LinkApi.OnEnterTest());
                // The handler's frequency receives 1000, the last argument here.
                LinkApi.OnPresentStimulus(0, 1, 2, 40, 1000);
                // The link reads back the array assigned to MaxTestLevels, whose entry 7 is 70.
                Assert.Equal(70, LinkApi.OnReportMaxTestLevels()[7]);
                int* thresholds = stackalloc int[8];
                for (int i = 0; i < 8; i++)
                    thresholds[i] = 10 * i;
                // fixed pins the string so it passes as a pointer; thresholds[7] = 10 * 7 = 70,
                // expected in right[7].
                fixed (char* text = "E1F2Z3")
                    LinkApi.OnSaveResults(thresholds, thresholds, text);

                Assert.Equal(1000, frequency);
                Assert.Equal(70, right[7]);
                Assert.Equal("E1F2Z3", log);

                wrapper.Close();
                Assert.False(wrapper.IsOpen);
            }
        }
    }
}
