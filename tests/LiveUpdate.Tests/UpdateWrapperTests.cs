/*
 * Asserts that UpdateWrapper.Failed treats DEF_ERROR_FAIL and 0x70001004
 * (UpdateResult.INTERNET_NOT_AVAILABLE) as failures but not success OR install-success. It also
 * asserts that EqualResult matches 0x41 with one constant but not another.
 */
using LiveUpdate.Interop;
using Xunit;

namespace LiveUpdate.Tests
{
    public class UpdateWrapperTests
    {
        [Fact]
        public void FailedAndEqualResultDecodeEngineCodes()
        {
            Assert.True(UpdateWrapper.Failed(UpdateConstants.DEF_ERROR_FAIL));
            Assert.True(UpdateWrapper.Failed(0x70001004));
            Assert.False(UpdateWrapper.Failed(UpdateConstants.DEF_ERROR_SUCCESS | UpdateConstants.DEF_ERROR_INST_SUCCESS));

            Assert.True(UpdateWrapper.EqualResult(0x41, UpdateConstants.DEF_ERROR_INST_SUCCESS));
            Assert.False(UpdateWrapper.EqualResult(0x41, UpdateConstants.DEF_ERROR_REBOOT_NEEDED));
        }
    }
}
