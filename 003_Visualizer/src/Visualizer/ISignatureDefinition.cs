using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Visualizer
{
    /// <summary>
    /// IUnknown-only, so members are bound by vtable order; reordering or inserting members breaks
    /// compiled COM clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("2CE158CA-D4AF-469E-97D4-33613964DD34")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISignatureDefinition
    {
        /// <summary>
        /// ФИО подписанта.
        /// </summary>
        string Fio { get;  }

        /// <summary>
        /// Роль подписанта.
        /// </summary>
        string Role { get;  }


        /// <summary>
        /// Подписано или нет.
        /// </summary>
        bool IsSigned { get;  }

        /// <summary>
        /// Есть ли дата.
        /// </summary>
        bool HaveSignDate { get;  }

        /// <summary>
        /// Дата подписи.
        /// </summary>
        DateTime SignDate { get;  }

        /// <summary>
        /// Подпись валидна.
        /// </summary>
        bool IsValid { get;  }


        /// <summary>
        /// Reflects the isMine flag passed when the entry was built.
        /// </summary>
        bool IsMine { get; }

        
        /// <summary>
        /// The handle is used as the owner window of the certificate dialog.
        /// </summary>
        void ShowCertificate(IntPtr hwndParent);
    }
}
