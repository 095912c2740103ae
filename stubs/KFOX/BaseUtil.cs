// Replacement for the COM library "kfox.baseutil" (interop namespace KFOX): the big-integer
// register engine that elite4 computes RSA with. Registers are numbered; each holds one
// non-negative System.Numerics.BigInteger. Only the members the code calls exist.
using System.Collections.Generic;
using System.Numerics;

namespace KFOX
{
    public interface IBaseUtil
    {
        int Add(int p, int q);
        int LargeInit(int n);
        int Letf(int r, int value);
        int Lsft(int r, int bits);
        int Rsft(int r, int bits);
        int Inc(int r, int value);
        int Gete(int r, int index);
        int Modpwr(int m, int e, int n);
    }

    public interface BaseUtil : IBaseUtil
    {
    }

    public class BaseUtilClass : BaseUtil
    {
        private readonly Dictionary<int, BigInteger> m_Regs = new Dictionary<int, BigInteger>();

        private BigInteger Reg(int r)
        {
            BigInteger v;
            return m_Regs.TryGetValue(r, out v) ? v : BigInteger.Zero;
        }

        public int Add(int p, int q)
        {
            return p + q;
        }

        /// <summary>清空全部寄存器；n 为每个寄存器的 32 位字数</summary>
        public int LargeInit(int n)
        {
            m_Regs.Clear();
            return 0;
        }

        /// <summary>r := value</summary>
        public int Letf(int r, int value)
        {
            m_Regs[r] = new BigInteger(value);
            return 0;
        }

        /// <summary>r := r shl bits</summary>
        public int Lsft(int r, int bits)
        {
            m_Regs[r] = Reg(r) << bits;
            return 0;
        }

        /// <summary>r := r shr bits</summary>
        public int Rsft(int r, int bits)
        {
            m_Regs[r] = Reg(r) >> bits;
            return 0;
        }

        /// <summary>r := r + value</summary>
        public int Inc(int r, int value)
        {
            m_Regs[r] = Reg(r) + value;
            return 0;
        }

        /// <summary>第 index 个 32 位字（0 为最低位）</summary>
        public int Gete(int r, int index)
        {
            return (int)(uint)((Reg(r) >> (32 * index)) & uint.MaxValue);
        }

        /// <summary>m := m ^ e mod n</summary>
        public int Modpwr(int m, int e, int n)
        {
            m_Regs[m] = BigInteger.ModPow(Reg(m), Reg(e), Reg(n));
            return 0;
        }
    }
}
