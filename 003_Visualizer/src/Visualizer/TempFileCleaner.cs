using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MathCore.Annotations;

namespace Visualizer
{
    /// <summary>
    /// Автоматическое удаление отработанных файлов через каждые 10 минут
    /// </summary>
    sealed class TempFileCleaner: IDisposable
    {
        /// <summary>
        /// Таймер, запускающий удаление файлов
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Экземпляр синглтона
        /// </summary>
        private static readonly TempFileCleaner instance = new TempFileCleaner();

        /// <summary>
        /// Объект для синхронизации доступа к экземпляру
        /// </summary>
        private static readonly object syncRoot = new Object();

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TempFileCleaner"/> 
        /// </summary>
        public TempFileCleaner() { timer = new Timer(o => Dispose(), null, new TimeSpan(0, 10, 0), new TimeSpan(0, 10, 0)); }

        /// <summary>
        /// Помечает файл на удаление
        /// </summary>
        /// <param name="file">Путь к файлу</param>
        public static void ScheduleDeletion([NotNull] string file)
        {
            if (instance == null) return;
            // The same lock as Dispose, so additions cannot change the list while it is being
            // walked.
            lock (syncRoot)
            {
                instance.fileList.Add(file);
            }
        }

        /// <summary>
        /// Список файлов, помеченных на удаление
        /// </summary>
        private List<string> fileList = new List<string>();

        /// <summary>
        /// Удаляет все файлы, помеченные на удаление
        /// </summary>
        public void Dispose()
        {
            if (fileList == null) return;
            lock (syncRoot)
            {
                // Files that cannot be deleted yet, for example while still open, stay in the list
                // for the next tick.
                var remaining = new List<string>();
                foreach (string file in fileList)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        remaining.Add(file);
                    }
                }
                fileList = remaining;
            }
        }
    }
}
