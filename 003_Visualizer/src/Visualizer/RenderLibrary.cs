/*
 * Declares P/Invoke entry points into the native xpsrender.dll, all using the Cdecl calling
 * convention. A document handle from open_xps or open_xps2 yields page handles through open_page
 * or open_page2. A page is rendered to a file or to a caller-supplied buffer and released with
 * close_page, and close_xps then releases the document; ExtractThumbnail follows this order. The
 * variants ending in 2 take the same arguments plus an error buffer pointer and its size. File
 * names are byte arrays marshaled as a pointer to their first element, and the callers shown
 * encode them as UTF-8.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

// XPS Rendering API

namespace Visualizer
{
    public static class RenderLibrary
    {
        /// <summary>
        /// Returns the document handle and writes the page count into pages. ExtractThumbnail
        /// renders nothing when the count is zero or less, but still closes the handle.
        /// </summary>
        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_xps([MarshalAs(UnmanagedType.LPArray)] byte[] file_name,
            [MarshalAs(UnmanagedType.I4)] ref int pages);

        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_xps2([MarshalAs(UnmanagedType.LPArray)] byte[] file_name,
            [MarshalAs(UnmanagedType.I4)] ref int pages, IntPtr err_buffer,
            [MarshalAs(UnmanagedType.I4)] int err_buffer_size);

        /// <summary>
        /// ExtractThumbnail passes 0 for its first page and reads the page size back through width
        /// and height, replacing the values it passed in.
        /// </summary>
        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_page(IntPtr ctx, [MarshalAs(UnmanagedType.I4)] int pagenum,
            [MarshalAs(UnmanagedType.I4)] ref int width, [MarshalAs(UnmanagedType.I4)] ref int height);

        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr open_page2(IntPtr ctx, [MarshalAs(UnmanagedType.I4)] int pagenum,
            [MarshalAs(UnmanagedType.I4)] ref int width, [MarshalAs(UnmanagedType.I4)] ref int height, IntPtr err_buffer,
            [MarshalAs(UnmanagedType.I4)]int err_buffer_size);
       
        /// <summary>
        /// ExtractThumbnail passes the scaled page size as page_width and page_height and the
        /// region 0, 0, pageWidth, pageHeight, so the whole page is written to the named file.
        /// </summary>
        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void render_to_file(IntPtr page, [MarshalAs(UnmanagedType.I4)] int page_width,
            [MarshalAs(UnmanagedType.I4)] int page_height,    [MarshalAs(UnmanagedType.I4)] int x, [MarshalAs(UnmanagedType.I4)] int y,
            [MarshalAs(UnmanagedType.I4)] int width, [MarshalAs(UnmanagedType.I4)] int height, [MarshalAs(UnmanagedType.LPArray)] byte[] file_name);

        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void render_to_file2(IntPtr page, [MarshalAs(UnmanagedType.I4)] int page_width,
            [MarshalAs(UnmanagedType.I4)] int page_height, [MarshalAs(UnmanagedType.I4)] int x, [MarshalAs(UnmanagedType.I4)] int y,
            [MarshalAs(UnmanagedType.I4)] int width, [MarshalAs(UnmanagedType.I4)] int height, 
            [MarshalAs(UnmanagedType.LPArray)] byte[] file_name, IntPtr err_buffer, [MarshalAs(UnmanagedType.I4)] int err_buffer_size);

        /// <summary>
        /// ExtractThumbnail calls this last, after close_page has released the page opened from
        /// this document.
        /// </summary>
        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_xps(IntPtr ctx);

        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close_page(IntPtr page);

        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void render_to_buffer(IntPtr page, [MarshalAs(UnmanagedType.I4)] int page_width,
            [MarshalAs(UnmanagedType.I4)] int page_height, [MarshalAs(UnmanagedType.I4)] int x, [MarshalAs(UnmanagedType.I4)] int y,
            [MarshalAs(UnmanagedType.I4)] int width, [MarshalAs(UnmanagedType.I4)] int height, IntPtr buffer);
        [DllImport("xpsrender.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void render_to_buffer2(IntPtr page, [MarshalAs(UnmanagedType.I4)] int page_width,
            [MarshalAs(UnmanagedType.I4)] int page_height, [MarshalAs(UnmanagedType.I4)] int x, [MarshalAs(UnmanagedType.I4)] int y,
            [MarshalAs(UnmanagedType.I4)] int width, [MarshalAs(UnmanagedType.I4)] int height, IntPtr buffer, IntPtr err_buffer,
            [MarshalAs(UnmanagedType.I4)] int err_buffer_size);
    }
}
