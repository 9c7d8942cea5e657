/*
 * Checks that the DFU operation context marshals to the SDK's byte layout, starts zeroed when
 * allocated, and that the erase and upgrade operation codes match the SDK's values.
 */
using System;
using System.Runtime.InteropServices;
using EvreLor.utils;
using Xunit;

namespace EvreLor.Tests
{
    public class FirmwareTests
    {
        [Fact]
        public void OperationContextHasTheSdkLayoutAndStartsZeroed()
        {
            // the upgrade window allocates a fresh context for each status poll
            var context = (HardWareUpdate.DFUThreadContext)HardWareUpdate.Alloc(typeof(HardWareUpdate.DFUThreadContext));
            Assert.Equal(0u, context.ErrorCode);
            Assert.Equal(3, context.LastDFUStatus.bwPollTimeout.Length);

            // Offsets are written relative to one pointer size, so the expectations hold in both
            // 32-bit and 64-bit processes.
            int pointer = IntPtr.Size;
            Type type = typeof(HardWareUpdate.DFUThreadContext);
            Assert.Equal(40 + pointer, (int)Marshal.OffsetOf(type, "szDevLink"));
            Assert.Equal(40 + pointer + 264, (int)Marshal.OffsetOf(type, "Percent"));
            Assert.Equal(40 + pointer + 273, (int)Marshal.OffsetOf(type, "CurrentRequest"));
            Assert.Equal(40 + pointer + 293, (int)Marshal.OffsetOf(type, "ErrorCode"));
            // For example, a 64-bit process gives 40 + 8 + 297 + 8 = 353 bytes.
            Assert.Equal(40 + pointer + 297 + pointer, Marshal.SizeOf(type));

            // the erase pass is relaunched as the upgrade pass with the SDK's codes
            Assert.Equal(3, (int)DFUAPI.STATUS.OPERATION_LOAD_DEVICE);
            Assert.Equal(4, (int)DFUAPI.STATUS.OPERATION_DOWNLOAD);
        }
    }
}
