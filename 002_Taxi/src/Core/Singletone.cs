/*
 * Holds one lazily created T per type argument, built through its public parameterless constructor
 * and created at most once even under concurrent first access.
 */
using System;

namespace Core
{
    public class Singletone<T> where T : class
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() =>
            (T) Activator.CreateInstance(typeof(T))
            , System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static T Instance => instance.Value;
    }
}
