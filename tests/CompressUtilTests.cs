using System.Text;
using Connectivity.Library.Common.Utilities;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    public class CompressUtilTests
    {
        [Fact]
        public void DeflateThenInflateGivesTheBytesBack()
        {
            byte[] data = Encoding.UTF8.GetBytes(new string('a', 500) + "xyz");
            byte[] packed = CompressUtil.DeflateBuffer(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, CompressUtil.InflateBuffer(packed));
        }
    }
}
