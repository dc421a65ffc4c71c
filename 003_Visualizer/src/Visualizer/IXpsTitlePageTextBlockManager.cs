using System;
using System.Runtime.InteropServices;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    /// <summary>
    /// Интерфейс предоставляет возможность перемещения элемента &lt;TextBlock  
    /// xml:space="preserve"&gt; и все последующие элементы &lt;Path&gt; с титульной 
    /// страницы в страницу документа и их обратное перемещение.
    /// Данная возможность востребована в старых форматах, до изменения документации   
    /// XPS v1, Microsoft.
    /// </summary>
    [ComVisible(true)]
    [Guid("0619466E-C34A-11E0-BE3F-D7004824019B")]
    public interface IXpsTitlePageTextBlockManager
    {
        /// <summary>
        /// Takes the file path and the text block content to place on the page.
        /// </summary>
        void MoveTextBlockToPage(string fileName, string textBlock);
        /// <summary>
        /// Reverses MoveTextBlockToPage for the given file.
        /// </summary>
        void RemoveTextBlock(string fileName);
    }
}
