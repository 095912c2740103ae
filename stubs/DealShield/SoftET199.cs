// Stand-in for the FeiTian ET199 USB key and its driver (the dongle layer 021 imports as
// Kingdee.DRAVEZA.MobAppSer.DealShield). No key is ever present: opening fails, the key ID is
// empty, reads and writes fail, and the lock reader reports an evaluation copy.
namespace Kingdee.DRAVEZA.MobAppSer.DealShield
{
    /// <summary>锁读取接口</summary>
    public interface ILockReader
    {
        /// <summary>true: 没有有效的加密锁（试用）</summary>
        bool IsEvalCopy();
    }

    public class SoftET199 : ILockReader
    {
        /// <summary>打开加密锁；没有锁时返回 false</summary>
        public bool HardwareKeyOpen(bool checkEval)
        {
            return false;
        }

        /// <summary>加密锁硬件号（16进制）；没有锁时为空</summary>
        public string HardwareKeyID_HEX()
        {
            return string.Empty;
        }

        /// <summary>从锁的数据区 offset 处读 len 字节；没有锁时返回 false</summary>
        public bool HardwareKeyRead(int offset, int len, out byte[] data)
        {
            data = null;
            return false;
        }

        /// <summary>写数据到锁的数据区 offset 处；没有锁时返回 false</summary>
        public bool HardwareKeyWrite(int offset, byte[] data)
        {
            return false;
        }

        public bool IsEvalCopy()
        {
            return true;
        }
    }
}
