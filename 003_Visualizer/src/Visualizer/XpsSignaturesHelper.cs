/*
 * Wraps one opened XPS document and its first fixed document to manage signature requests and
 * actual digital signatures. Each request is a signature definition whose SpotId is derived from a
 * login, and a signature matches a request when its Id equals that SpotId. Open or OpenReadOnly
 * must be called before any other member and Close at the end, because every method uses the
 * fields they set. The signing certificate is picked on first use and cached for the life of the
 * instance. As a MarshalByRefObject, it can be used by reference from another application domain.
 */
using System;
using System.IO;
using System.Windows.Xps.Packaging;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using PeldaLin;
using Visualizer.Properties;

namespace Visualizer
{
    class XpsSignaturesHelper : MarshalByRefObject
    {
        /// <summary>
        /// When set, this handle owns the certificate selection dialog.
        /// </summary>
        private IntPtr? _parentWindowHandle;
        private XpsDocument xpsDocument;
        private IXpsFixedDocumentSequenceReader fixedSequence;
        private IXpsFixedDocumentReader fixedDocument;
        private X509Certificate2 certificate;

        public void SetParentWindowHandle(IntPtr? parentWindowHandle)
        {
            _parentWindowHandle = parentWindowHandle;
        }

        private X509Certificate2 Certificate
        {
            // Selection runs only once; later signings reuse the same certificate without asking
            // again.
            get { return certificate ?? (certificate = SelectCertificate()); }
        }

        public void Open(string fileName)
        {
            OpenFile(fileName, false);
        }

        public void OpenReadOnly(string fileName)
        {
            OpenFile(fileName, true);
        }

        private void OpenFile(string fileName, bool readOnly)
        {
            xpsDocument = new XpsDocument(fileName, readOnly ? FileAccess.Read : FileAccess.ReadWrite);
            fixedSequence = xpsDocument.FixedDocumentSequenceReader;
            // Only the first fixed document of the sequence is used for signature definitions.
            fixedDocument = fixedSequence.FixedDocuments[0];
        }

        public bool HaveSigns()
        {
            return xpsDocument.Signatures.Count != 0;
        }

        public string GetSignAuthors(string skipLogin)
        {
            // The result stays null when no other signer is found; otherwise each name ends with a
            // newline, as in "A\nB\n". Concatenating onto null treats it as an empty string.
            string result = null;
            foreach (XpsDigitalSignature digitalSignature in xpsDocument.Signatures)
            {
                XpsSignatureDefinition definition = GetDefinitionBy(digitalSignature.Id);
                if (definition != null)
                {
                    // The definition that belongs to skipLogin is left out, so the caller's own
                    // signature is not listed.
                    if (XpsWorkflow.IsUserDefinition(definition, skipLogin)) continue;
                    var signer = definition.RequestedSigner;
                    if (signer == null)
                    {
                        // Falls back to the certificate's simple name when the definition names no
                        // signer. Definitions added by AddDefinition never have a null signer,
                        // because EmptyIfNull turns null into an empty string.
                        var certificate = digitalSignature.SignerCertificate
                            as X509Certificate2;
                        signer = certificate.GetNameInfo(X509NameType.SimpleName, false);
                    }
                    result += signer + "\n";
                }
            }
            return result;
        }

        public void AddDefinition(string login, string fio, string role, DateTime signBy)
        {
            AddDefinition(login, fio, role, (DateTime?)signBy);
        }

        public void AddDefinition(string login, string fio, string role)
        {
            AddDefinition(login, fio, role, null);
        }

        public void Clear()
        {
            // Signatures are removed before the definitions they refer to, always taking index 0
            // until none are left.
            while (xpsDocument.Signatures.Count > 0)
            {
                xpsDocument.RemoveSignature(xpsDocument.Signatures[0]);
            }
            // The definitions are copied first because removing items from the live collection
            // while looping over it would break the enumeration.
            List<XpsSignatureDefinition> list = new List<XpsSignatureDefinition>(fixedDocument.SignatureDefinitions);
            foreach (XpsSignatureDefinition xpsSignatureDefinition in list)
            {
                fixedDocument.RemoveSignatureDefinition(xpsSignatureDefinition);
            }
            // The commit writes the removals to the package.
            fixedDocument.CommitSignatureDefinition();
        }

        public void SignAs(string login)
        {
            // The first definition that belongs to the login is signed, and then the method
            // returns.
            foreach (XpsSignatureDefinition definition in fixedDocument.SignatureDefinitions)
            {
                if (!XpsWorkflow.IsUserDefinition(definition, login))
                    continue;

                // The certificate is embedded, no parts are restricted from later changes, and the
                // signature Id is the definition's SpotId, which is how GetSignatures and
                // GetDefinitionBy pair them later.
                xpsDocument.SignDigitally(Certificate, true, XpsDigSigPartAlteringRestrictions.None, definition.SpotId.Value);

                return;
            }

            // This is reached only when no definition belongs to the login.
            throw new ApplicationException(Resources.UnknownSignQuery);
        }

        public void Close()
        {
            xpsDocument.Close();
        }

        private X509Certificate2 SelectCertificate()
        {
            // Reads the current user's personal store. The collection is taken before the store is
            // closed, so the filtering below works on that copy.
            X509Store x509Store = new X509Store(StoreLocation.CurrentUser);
            x509Store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection x509Certificate2Collection = x509Store.Certificates;
            x509Store.Close();
            // Keeps only certificates that are valid at this moment, allow digital signatures, and
            // have a private key, which signing needs.
            x509Certificate2Collection = x509Certificate2Collection.Find(X509FindType.FindByTimeValid, DateTime.Now, true);
            x509Certificate2Collection = x509Certificate2Collection.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
            X509Certificate2Collection certificatesWithPrivateKey = new X509Certificate2Collection();
            foreach (var certificate in x509Certificate2Collection)
            {
                if (certificate.HasPrivateKey)
                {
                    certificatesWithPrivateKey.Add(certificate);
                }
            }
            x509Certificate2Collection = certificatesWithPrivateKey;
            if (x509Certificate2Collection.Count == 0)
            {
                throw new ApplicationException(Resources.NoMatchingCertificate);
            }
            // A single match is used without showing a dialog.
            if (x509Certificate2Collection.Count == 1)
            {
                return x509Certificate2Collection[0];
            }
            x509Certificate2Collection = _parentWindowHandle.HasValue
                                             ? X509Certificate2UI.SelectFromCollection(x509Certificate2Collection,
                                                                                       Resources.ChoosingCertificate,
                                                                                       Resources.ChooseNeededCertificate,
                                                                                       X509SelectionFlag.SingleSelection,
                                                                                       _parentWindowHandle.Value)
                                             : X509Certificate2UI.SelectFromCollection(x509Certificate2Collection,
                                                                                       Resources.ChoosingCertificate,
                                                                                       Resources.ChooseNeededCertificate,
                                                                                       X509SelectionFlag.SingleSelection);
            // If the user cancels or selects nothing, the dialog returns an empty collection,
            // which is treated as an error.
            if (x509Certificate2Collection.Count == 0)
            {
                throw new ApplicationException(Resources.NeedChooseCertificate);
            }
            return x509Certificate2Collection[0];
        }

        private void AddDefinition(string login, string fio, string role, DateTime? signBy)
        {
            XpsSignatureDefinition xpsSignatureDefinition = new XpsSignatureDefinition();
            // Null name and role are stored as empty strings; SignBy is left null when no deadline
            // is given.
            xpsSignatureDefinition.RequestedSigner = EmptyIfNull(fio);
            xpsSignatureDefinition.SignBy = signBy;
            xpsSignatureDefinition.Intent = EmptyIfNull(role);
            xpsSignatureDefinition.SpotId = XpsWorkflow.LoginToGuid_new(login);
            fixedDocument.AddSignatureDefinition(xpsSignatureDefinition);
            // Each definition is committed right away.
            fixedDocument.CommitSignatureDefinition();
        }

        private static string EmptyIfNull(string origin)
        {
            if (origin == null) return string.Empty;
            return origin;
        }

        private XpsSignatureDefinition GetDefinitionBy(Guid? spotId)
        {
            // Signatures without an Id can match no definition.
            if (spotId == null) return null;

            foreach (XpsSignatureDefinition def in fixedDocument.SignatureDefinitions)
            {
                if (def.SpotId == spotId) return def;
            }

            return null;
        }

        public List<SignatureInfo> GetSignatures(string login)
        {
            var list = new List<SignatureInfo>();
            foreach (var def in fixedDocument.SignatureDefinitions)
            {
                // Definitions without a SpotId cannot be paired with a signature and are skipped.
                if (def.SpotId == null) continue;

                XpsDigitalSignature sign = null;
                for (int i = 0; i < xpsDocument.Signatures.Count; i++)
                    if (xpsDocument.Signatures[i].Id == def.SpotId)
                    {
                        sign = xpsDocument.Signatures[i];
                        break;
                    }

                var userDef = XpsWorkflow.IsUserDefinition(def, login);
                // The signature stays null when the request has not been signed yet.
                list.Add(new SignatureInfo(def, sign, userDef));
            }

            return list;
        }
    }
}
