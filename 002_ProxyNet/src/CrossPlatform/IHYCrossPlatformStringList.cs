/*
 * Defines a string list for passing across the interface boundary. It supports adding, inserting
 * and removing by index, a count, and an indexer that reads and writes.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("DB4051FB-6A49-4ca6-920D-42234E1F578F"), Delphi(Unit="uHYCrossPlatformInterfaces.pas")]
    public interface IHYCrossPlatformStringList : IHYCrossPlatformInterface
    {
        void Add(string aString);
        void Insert(int aIndex, string aString);
        void Remove(int aIndex);

        int Count { get; }

        string this[int aIndex] { get; set; }
    }
}
