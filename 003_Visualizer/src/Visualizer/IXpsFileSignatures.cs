/*
 * COM-visible interface for signatures in an XPS file, implemented by XpsFileSignatures. Open
 * comes first; definitions can then be added, signed, listed or cleared before Close. One
 * AddDefinition overload also takes a sign-by date.
 */
using System;
using System.Runtime.InteropServices;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    [ComVisible(true)]
    [Guid("664A1141-DE8A-4B8B-875D-B12D1E4D623C")]
    public interface IXpsFileSignatures : IHYCrossPlatformInterface
    {
        void Open(string fileName, bool readOnly);
        bool HaveSigns();
        string GetSignAuthors(string skipLogin);
        void AddDefinition(string login, string fio, string role, DateTime signBy);
        void AddDefinition(string login, string fio, string role);
        void SignAs(string login);
        void Clear();
        void Close();
        int GetSignatureCount();
        ISignatureDefinition GetSignature(int index);
    }
}
