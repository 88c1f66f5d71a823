using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.Calteza.PosClient;
using LormeDor.Front.Plugins.Calteza.UI;

namespace LormeDor.Front.Plugins.Calteza.Common
{
    internal static class Extensions
    {
        /// <summary>
        /// Shows the user each inner exception of a failed loyalty server call: an unavailable
        /// server as a fixed text, any other failure (a PosException carries the server's text)
        /// with its own message.
        /// </summary>
        public static void HandleAggregateExceptionFromPos(this AggregateException exception)
        {
            foreach (var inner in exception.InnerExceptions)
            {
                if (inner is CscServerUnavailableException)
                    UiCaller.ShowMessageBox("Сервер лояльности CSC недоступен. Повторите попытку позже.");
                else
                    UiCaller.ShowMessageBox(inner.Message);
            }
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
