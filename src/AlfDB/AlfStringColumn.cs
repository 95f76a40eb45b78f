/*
 * String-typed AlfColumn; its Read override reads nothing and leaves the stream position
 * unchanged.
 */
using System.IO;

namespace Connectivity.Library.Common.AlfDB
{
	public class AlfStringColumn : AlfColumn
	{
        public AlfStringColumn(string name) : base(name)
        {
        }

        public override void Read(BinaryReader input, long size)
        {
        }
    }
}
