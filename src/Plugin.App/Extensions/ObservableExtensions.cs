/*
 * Rx filter that drops null items from a stream of reference-type values.
 */
using System;
using System.Reactive.Linq;

namespace Plugin.App.Extensions
{
    public static class ObservableExtensions
    {
        public static IObservable<T> WhereNotNull<T>(this IObservable<T> source) where T : class
            => source.Where(item => item != null);
    }
}
