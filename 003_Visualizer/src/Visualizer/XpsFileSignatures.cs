/*
 * Works with digital signatures in an XPS file through an XpsSignaturesHelper created inside a
 * separate AppDomain for each opened file. OpenFile creates that domain with MyComputer zone
 * evidence and the current base directory. It then unwraps the helper, hands it the optional
 * parent window handle and opens the file read-only or for writing. Close closes the helper and
 * unloads the domain. Every other member forwards to the helper, so Open must come first.
 * Signature objects are cached in a list and refreshed lazily; isDirty is set by opening and by
 * each call that may change the package.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.IO.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Controls;
using System.Windows;
using System.Drawing.Imaging;
using System.Windows.Documents;
using System.Reflection;
using System.Windows.Documents.Serialization;
using System.Security.Policy;
using Proxy.Net;
using Visualizer.Properties;

namespace Visualizer
{
    /// <summary>
    /// Класс, предоставляющий методы для работы с электронной подписью в XPS файлах.
    /// </summary>
    [Plugin]
    public class XpsFileSignatures : 
        NonVisualPlugin, 
        IXpsFileSignatures
    {
        /// <summary>
        /// Nullable so the parameterless constructor can hand the helper no window.
        /// </summary>
        private readonly IntPtr? parentWindowHandle;
        /// <summary>
        /// Set by OpenFile and cleared by Close; OpenFile throws ApplicationException while it is
        /// set.
        /// </summary>
        private AppDomain domain;
        private XpsSignaturesHelper helper = null;
        private List<SignatureInfo> signatures = null;
        /// <summary>
        /// When set, GetSignatureCount reloads the list from the helper before answering.
        /// </summary>
        private bool isDirty = false;
        /// <summary>
        /// Конструктор.
        /// </summary>
        public XpsFileSignatures()
        {
            this.parentWindowHandle = null;
        }
        public XpsFileSignatures(IntPtr parentWindowHandle)
        {
            this.parentWindowHandle = parentWindowHandle;
        }

        public void Open(string fileName, bool readOnly)
        {
            OpenFile(fileName, readOnly);
        }

        internal void OpenFile(string fileName, bool readOnly)
        {
            if (domain != null)
            {
                throw new ApplicationException(Resources.FileAlreadyOpen);
            }

            // The helper domain gets MyComputer zone evidence and the same application base, so it
            // probes for assemblies in the same directory as the current domain.
            Evidence evidence = new Evidence();
            evidence.AddHost(new Zone(System.Security.SecurityZone.MyComputer));

            AppDomainSetup domainSetup = new AppDomainSetup();
            domainSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
 
            domain = AppDomain.CreateDomain("VisualizerSigningDomain",evidence,domainSetup);
                
            // Created in the new domain by assembly and type name, then unwrapped for use from
            // this domain.
            helper = (XpsSignaturesHelper)domain.CreateInstanceAndUnwrap(
                typeof(XpsSignaturesHelper).Assembly.FullName,
                typeof(XpsSignaturesHelper).FullName
            );

            helper.SetParentWindowHandle(parentWindowHandle);
            if (readOnly)
            {
                helper.OpenReadOnly(fileName);
            }
            else
            {
                helper.Open(fileName);
            }

            // Marks the cache stale, so the first GetSignatureCount or GetSignature after opening
            // reads the signatures.
            isDirty = true;
        }

        public bool HaveSigns()
        {
            return helper.HaveSigns();
        }

        public string GetSignAuthors(string skipLogin)
        {
            return helper.GetSignAuthors(skipLogin);
        }

        public void AddDefinition(string login, string fio, string role, DateTime signBy)
        {
            helper.AddDefinition(login, fio, role, signBy);
            isDirty = true;
        }

        public void AddDefinition(string login, string fio, string role)
        {
            helper.AddDefinition(login, fio, role);
            isDirty = true;
        }

        public void SignAs(string login)
        {
            helper.SignAs(login);
            isDirty = true;
        }

        public void Clear()
        {
            helper.Clear();
            isDirty = true;
        }

        /// <summary>
        /// Unloading the domain discards the helper's domain, and signatures is reset; after Close
        /// every helper-backed call needs a new Open first.
        /// </summary>
        public void Close()
        {
            helper.Close();
            helper = null;

            AppDomain.Unload(domain);
            domain = null;

            signatures = null;
        }

        /// <summary>
        /// Unlike GetSignatureCount, this bypasses the cache and asks the helper every time,
        /// passing the caller's login.
        /// </summary>
        internal List<SignatureInfo> GetSignatures(string login)
        {
            return helper.GetSignatures(login);
        }


        public int GetSignatureCount()
        {
            // Example: after AddDefinition sets isDirty, the next call reloads from the helper and
            // clears the flag. Later calls reuse the list until another change.
            if (signatures == null || isDirty)
            {
                signatures = helper.GetSignatures(string.Empty);
                isDirty = false;
            }
            return signatures.Count;
        }

        public ISignatureDefinition GetSignature(int index)
        {
            // Refreshes through GetSignatureCount when stale; an index outside the list throws
            // ArgumentOutOfRangeException from List.
            if (isDirty)
            {
                GetSignatureCount();
            }
            return signatures[index];
        }
    }
}
