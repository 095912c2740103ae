/*
 * Wraps a Win32 named file-mapping object backed by the paging file, so processes can share one
 * block of memory by name. InitMap must run first: it opens the named mapping or creates it, then
 * maps a read-write view whose handle and address are kept in the public fields. WriteMap copies a
 * NUL-terminated string to the start of the view, and ReadMap copies a chosen number of bytes from
 * there into MapValue. CloseMaping unmaps the view and closes the handle.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class FileMapping
    {
        /// <summary>
        /// Length of the view in bytes, set by InitMap and capped at 8 MiB.
        /// </summary>
        uint m_iNumberBytesMap;
        //往映射文件中写入内容    
        byte[] m_btWrite;

        //从映射文件中读取内容    
        byte[] m_btRead;

        private const int INVALID_HANDLE_VALUE = -1;
        private const int PAGE_READONLY = 0x02;
        private const int PAGE_READWRITE = 0x04;
        private const int PAGE_WRITECOPY = 0x08;
        private const int PAGE_EXECUTE = 0x10;
        private const int PAGE_EXECUTE_READ = 0x20;
        private const int PAGE_EXECUTE_READWRITE = 0x40;
        private const int FILE_MAP_COPY = 0x0001;
        private const int FILE_MAP_WRITE = 0x0002;
        private const int FILE_MAP_READ = 0x0004;
        /// <summary>
        /// 0x2 | 0x4 = 0x6, read and write together; InitMap uses it both to open the mapping and
        /// to map the view.
        /// </summary>
        private const int FILE_MAP_ALL_ACCESS = 0x0002 | 0x0004;
        private const int SEC_COMMIT = 0x8000000;
        private const int SEC_IMAGE = 0x1000000;
        private const int SEC_NOCACHE = 0x10000000;
        private const int SEC_RESERVE = 0x4000000;


        /// <summary>
        /// 打开共享内存
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateFileMapping")]
        public static extern IntPtr CreateFileMapping(int hFile, IntPtr lpAttributes,
           uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow,
           string lpName);
        /// <summary>
        /// Same CreateFileMapping entry point as above, but the handle parameter is an IntPtr, so
        /// new IntPtr(-1) passes an all-ones handle at the process pointer width.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateFileMapping")]
        private static extern IntPtr CreateFileMappingPtr(IntPtr hFile, IntPtr lpAttributes,
           uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow,
           string lpName);
        [DllImport("Kernel32.dll", EntryPoint = "OpenFileMapping")]
        public static extern IntPtr OpenFileMapping(uint dwDesiredAccess, [
           MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, string lpName);
        [DllImport("Kernel32.dll", EntryPoint = "MapViewOfFileEx")]
        public static extern IntPtr MapViewOfFileEx(IntPtr hFileMappingObject,
           uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow,
           uint dwNumberOfBytesToMap, IntPtr lpBaseAddress);
        [DllImport("Kernel32.dll", EntryPoint = "UnmapViewOfFile")]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);
        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("Kernel32.dll", EntryPoint = "GetLastError")]
        public static extern uint GetLastError();
        /// <summary>
        ///     初始化内存块    
        /// </summary>
        /// <param name="strTitle">内存块名称</param>
        /// <param name="uiMaxNum">内存块长度</param>
        /// <returns></returns>
        public bool InitMap(string strTitle, uint uiMaxNum)
        {
            IntPtr iIntPtrNULL = IntPtr.Zero;

            /**//// <summary>
            /// iNumberBytesMap：内存的长度.
            /// 超出范围时取最大长度8M
            /// 范围：[0~8M];
            /// </summary>
            if ((uiMaxNum < 0) || (uiMaxNum > (8 * 1024 * 1024)))
            {
                // uiMaxNum is unsigned, so only the upper bound can apply: 10,000,000 becomes
                // 8,388,608 (8 * 1024 * 1024), while 4096 is kept.
                m_iNumberBytesMap = 8 * 1024 * 1024;
            }
            else
            {
                m_iNumberBytesMap = uiMaxNum;
            }

            /**//// <summary>
            /// 取得已开好的Map内存块的句柄
            /// </summary>
            m_iPtrMapingHwnd = OpenFileMapping(FILE_MAP_ALL_ACCESS, false, strTitle);

            // A zero handle means the named mapping could not be opened, so a new one is created
            // under the same name with the clamped size.
            if (m_iPtrMapingHwnd == IntPtr.Zero)
            {
                /**//// <summary>
                /// 建立一个内存映射文件.
                /// INVALID_HANDLE_VALUE = -1, 意味着内存映射文件建在系统的交换文件内
                /// 物理存储器中，而不是一个硬盘驱动器的文件系统上，因此，必须指定
                /// 文件映射对象的大小，而且还应确定你想让内存映射文件占用多少物
                /// 理存储器（物理存储器或 RAM）。
                /// </summary>
                m_iPtrMapingHwnd = CreateFileMappingPtr(new IntPtr(INVALID_HANDLE_VALUE), iIntPtrNULL, PAGE_READWRITE, 0x00000000, m_iNumberBytesMap, strTitle);
            }

            /**//// <summary>
            /// MapViewOfFile 把文件映射对象的数据映射到进程的地址空间上。
            /// 这里必须特别注意的是，最终要调用UmMapViewOfFile把文件映射对象
            /// 从进程的地址空间中解除，否则，内核对象“文件映射对象”永远不
            /// 会被破毁。
            /// 如果文件映射对象被破毁，那么已经被写入的数据都会丢失。
            /// 备注：dwFileOffsetHigh,dwFileOffsetLow 这两个参数说明文件的映射
            /// 是从文件的那个字节开始的。当然该值须为系统分配粒度的整倍数。
            /// 确定系统分配粒度： GetSystemInfo()...dwAllocationGranularity
            /// </summary>
            if (m_iPtrMapingHwnd != IntPtr.Zero)
            {
                // The view always spans m_iNumberBytesMap bytes from offset 0, even when an
                // existing mapping of another size was opened.
                m_iPtrMapingView = MapViewOfFileEx(m_iPtrMapingHwnd, FILE_MAP_ALL_ACCESS, 0, 0, m_iNumberBytesMap, iIntPtrNULL);
                if (m_iPtrMapingView == IntPtr.Zero)
                {
                    return false;
                }

            }
            else
            {
                return false;
            }



            return true;
        }

        /// <summary>
        /// 向内存写入数据,小于内存长度
        /// </summary>
        /// <param name="strWrite">数据</param>
        /// <returns>是否写入成功</returns>
        public bool WriteMap(string strWrite)
        {
            bool ret = true;
            // The text is encoded with the system default ANSI code page plus one NUL byte and
            // copied to the start of the view, so "ab" writes 3 bytes; false is returned only when
            // no view is mapped.
            m_btWrite = Encoding.Default.GetBytes(strWrite + "\0");
            if (m_iPtrMapingView != IntPtr.Zero)
            {
                Marshal.Copy(m_btWrite, 0, m_iPtrMapingView, m_btWrite.Length);
            }
            else
            {
                ret = false;
            }
            return ret;

        }

        /// <summary>
        /// 读取的内存内容
        /// </summary>
        public byte[] MapValue
        {
            get { return m_btRead; }
        }

        /// <summary>
        /// 将内存中的内容存入Byte缓冲区
        /// </summary>
        /// <param name="ReadLength">读取长度</param>
        public bool ReadMap(int ReadLength)
        {
            bool ret = true;
            // Each call replaces MapValue with a new buffer of ReadLength bytes copied from the
            // start of the view; a reader of a WriteMap string has to find the NUL terminator
            // itself.
            m_btRead = new byte[ReadLength];
            if (m_iPtrMapingView != IntPtr.Zero)
            {
                Marshal.Copy(m_iPtrMapingView, m_btRead, 0, m_btRead.Length);
            }
            if (m_iPtrMapingView == IntPtr.Zero)
            {
                UnmapViewOfFile(m_iPtrMapingView);
                CloseHandle(m_iPtrMapingHwnd);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 关闭内存
        /// </summary>
        public void CloseMaping()
        {
            // Unmaps the view, then closes the mapping handle; the named object itself lasts while
            // any other process still holds a handle to it.
            UnmapViewOfFile(m_iPtrMapingView);
            CloseHandle(m_iPtrMapingHwnd);

        }

        /// <summary>
        /// Mapping handle from OpenFileMapping or CreateFileMapping; zero until InitMap obtains
        /// one.
        /// </summary>
        public IntPtr m_iPtrMapingHwnd = IntPtr.Zero;

        /// <summary>
        /// Base address of the mapped view; WriteMap and ReadMap test it against zero before
        /// copying.
        /// </summary>
        public IntPtr m_iPtrMapingView = IntPtr.Zero;
    }
}
