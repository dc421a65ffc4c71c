/*
 * Holds a snapshot of one signature definition in an XPS package, read once in the constructor
 * from the definition and, when present, its digital signature. The snapshot covers the signer,
 * intent, signed state, date, verification result and signer certificate. It is marked
 * Serializable, so it can be copied by value. The certificate is kept as raw bytes and rebuilt
 * into a certificate object only when ShowCertificate is called.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Windows.Documents.Serialization;
using System.IO.Packaging;

namespace Visualizer
{
    /// <summary>
    /// Содержит информацию о подписи.
    /// </summary>
    [Serializable]
    internal sealed class SignatureInfo: ISignatureDefinition
    {
        string      _fio;
        string      _role;
        bool        _isSigned;
        DateTime?   _signDate;
        bool        _isValid;
        bool        _isMine;
        byte[]      certificateRawData;
        /// <summary>
        /// Конструктор для неподписанного дефинишена.
        /// </summary>
        /// <param name="definition">Дефинишен</param>
        /// <param name="isMine">Мой ли логин</param>
        public SignatureInfo(XpsSignatureDefinition definition, XpsDigitalSignature signature, bool isMine)
        {
            _fio = definition.RequestedSigner;
            _role = definition.Intent;

            // A null signature means the definition is still unsigned.
            _isSigned = signature != null;
            if (signature != null)
            {
                // Signed entries report the actual signing time.
                _signDate = signature.SigningTime;
            }
            else
            {
                // Unsigned entries report the definition's nullable SignBy deadline; when it is
                // absent, HaveSignDate is false.
                _signDate = definition.SignBy;
            }

            // The && short-circuits, so Verify is only called when a signature exists; an unsigned
            // entry is always invalid.
            _isValid = _isSigned && (signature.Verify() == VerifyResult.Success);
            _isMine = isMine;

            if(signature != null)
            {
                certificateRawData = signature.SignerCertificate.GetRawCertData();
            }
        }


        /// <summary>
        /// ФИО подписанта.
        /// </summary>
        public string Fio
        {
            get { return _fio; }
        }


        /// <summary>
        /// Роль подписанта.
        /// </summary>
        public string Role
        {
            get { return _role; }
        }


        /// <summary>
        /// Подписано или нет.
        /// </summary>
        public bool IsSigned
        {
            get { return _isSigned; }
        }
        /// <summary>
        /// Есть ли дата.
        /// </summary>
        public bool HaveSignDate
        {
            get { return _signDate.HasValue; }
        }
        /// <summary>
        /// Дата подписи.
        /// </summary>
        public DateTime SignDate
        {
            // Without a date this returns a zero-tick DateTime, so callers should check
            // HaveSignDate first.
            get { return _signDate.HasValue ? _signDate.GetValueOrDefault() : new DateTime(0); }
        }

        /// <summary>
        /// Подпись валидна.
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
        }


        public bool IsMine
        {
            get { return this._isMine; }
        }


        /// <summary>
        /// Показать информацию о сертификате.
        /// </summary>
        /// <param name="hwndParent">Хэндл окна.</param>
        public void ShowCertificate(IntPtr hwndParent)
        {
            // Unsigned entries have no certificate bytes, and the call then does nothing.
            if(certificateRawData != null)
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2UI.DisplayCertificate(
                        new System.Security.Cryptography.X509Certificates.X509Certificate2(certificateRawData), hwndParent
                );
            }
        }
    }
}
