using System;
using System.Collections.Generic;

namespace Calbelia.Collections.Generic
{
	/// <summary>
	/// Класс расширения для словаря
	/// </summary>
    public static class DictionaryExtensions
    {
		/// <summary>
		/// В случае отсутсвия указанного значения ключа, добавляет в список новый ключ
		/// </summary>
		/// <typeparam name="TKey">Type of the key.</typeparam>
		/// <typeparam name="TValue">Type of the value.</typeparam>
		/// <param name="source">The source.</param>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException"></exception>
		public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue value)
        {
            // The added flag is discarded; callers that must know whether the dictionary changed
            // use the overload with the out parameter.
            bool unused;
            return GetOrAdd(source, key, value, out unused);
        }

        /// <summary>
        /// В случае отсутсвия указанного значения ключа, добавляет в список новый ключ
        /// </summary>
        /// <typeparam name="TKey">Type of the key.</typeparam>
        /// <typeparam name="TValue">Type of the value.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue value, out bool added)
        {
            // Set before any return so it is false for both a found key and a value equal to
            // default(TValue).
            added = false;

            TValue actual;
            // An existing entry always wins, and the passed value is ignored even if it differs.
            if (source.TryGetValue(key, out actual))
                return actual;

	        TValue defaultValue = default(TValue);
            // A value equal to default(TValue), such as null or 0, is returned but never stored,
            // so a later call with the same key still finds nothing.
            if (Equals(defaultValue, value)) return value;

            // Only reached when the key was absent and the value differs from default(TValue).
            added = true;

            // ReSharper disable PossibleNullReferenceException
			source[key] = defaultValue = value;
			// ReSharper restore PossibleNullReferenceException

            return defaultValue;
        }

        /// <summary>
        /// В случае отсутсвия указанного значения ключа, добавляет в список новый ключ
        /// </summary>
        /// <typeparam name="TKey">Type of the key.</typeparam>
        /// <typeparam name="TValue">Type of the value.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="key">The key.</param>
        /// <param name="factoryMethod">The factory method.</param>
        /// <returns></returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key,
                                                    Func<TKey, TValue> factoryMethod)
        {
            // The created flag is discarded; the factory still runs only when the key is absent.
            bool unused;
            return GetOrAdd(source, key, factoryMethod, out unused);
        }

        /// <summary>
        /// Gets the or add.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="key">The key.</param>
        /// <param name="factoryMethod">The factory method.</param>
        /// <param name="created">Object was created or took from dictionary</param>
        /// <returns></returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key,
                                                    Func<TKey, TValue> factoryMethod, out bool created)
        {
            // Stays false both when the key exists and when the factory returns default(TValue).
            created = false;

            TValue actual;

            // The factory is not called for an existing key, so any side effects it has happen
            // only on a miss.
            if (source.TryGetValue(key, out actual))
                return actual;
            
			// The factory is called on every miss, including repeat misses after it returned
			// default(TValue), since that result is never stored.
			actual = factoryMethod(key);

			TValue defaultValue = default(TValue);
			// A null or zero result is handed back to the caller unstored; created remains false.
			if (Equals(defaultValue, actual)) return actual;

            created = true;

            // ReSharper disable PossibleNullReferenceException
			source[key] = defaultValue = actual;
			// ReSharper restore PossibleNullReferenceException

            return defaultValue;
        }

        /// <summary>
        /// Same as the overload with the out flag, with the flag discarded.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key,
                                                    Action<TValue> updateExisting,
                                                    Func<TKey, TValue> factoryMethod)
        {
            bool unused;
            return GetOrAdd(source, key, updateExisting, factoryMethod, out unused);
        }

        /// <summary>
        /// Differs from the other overloads by running updateExisting on a hit, letting callers
        /// mutate a found entry in the same call.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key,
                                                    Action<TValue> updateExisting,
                                                    Func<TKey, TValue> factoryMethod, out bool created)
        {
            // False on a hit even though updateExisting may have changed the stored object.
            created = false;

            TValue actual;

            // updateExisting may be null, in which case a hit just returns the entry. It runs only
            // on hits, never on a newly created value.
            if (source.TryGetValue(key, out actual))
            {
                // если существует то обновляем
                if (updateExisting != null) updateExisting(actual);
                // и бросаем назад    
                return actual;
            }

			// Unlike updateExisting, factoryMethod is not null-checked, so a null factory throws
			// on a miss.
			actual = factoryMethod(key);

			TValue defaultValue = default(TValue);
			// A default result is neither stored nor passed to updateExisting.
			if (Equals(defaultValue, actual)) return actual;

            created = true;

			source[key] = defaultValue = actual;

			return defaultValue;
        }

        /// <summary>
        /// Passes t1 through to the factory so callers can avoid a capturing lambda; the created
        /// flag is discarded.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue, T1>(this IDictionary<TKey, TValue> source, TKey key,
                                                        T1 t1,
                                                        Func<TKey, T1, TValue> factoryMethod)
        {
            bool unused;
            return GetOrAdd(source, key, t1, factoryMethod, out unused);
        }

        /// <summary>
        /// Gets the or add.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <typeparam name="T1">Type of additional paremter</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="key">The key.</param>
        /// <param name="t1">additional paremter.</param>
        /// <param name="factoryMethod">The factory method.</param>
        /// <param name="created">Object was created or took from dictionary</param>
        /// <returns></returns>
        public static TValue GetOrAdd<TKey, TValue, T1>(this IDictionary<TKey, TValue> source, TKey key, T1 t1,
                                                        Func<TKey, T1, TValue> factoryMethod, out bool created)
        {
            // Same rules as the one-argument factory overload: false on a hit or on a default
            // result.
            created = false;

            TValue actual;

            if (source.TryGetValue(key, out actual))
                return actual;
            
			// t1 is passed only to the factory and plays no part in the lookup; two calls with the
			// same key but different t1 return the first stored value.
			actual = factoryMethod(key, t1);

			TValue defaultValue = default(TValue);
			// A default result is not cached, so the factory runs again with the next t1 on a
			// later miss.
			if (Equals(defaultValue, actual)) return actual;

            created = true;

            // ReSharper disable PossibleNullReferenceException
			source[key] = defaultValue = actual;
			// ReSharper restore PossibleNullReferenceException

		    return defaultValue;
        }

        /// <summary>
        /// Two-argument variant; the created flag is discarded.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue, T1, T2>(this IDictionary<TKey, TValue> source, TKey key,
                                                            T1 t1, T2 t2,
                                                            Func<TKey, T1, T2, TValue> factoryMethod)
        {
            bool unused;
            return GetOrAdd(source, key, t1, t2, factoryMethod, out unused);
        }

        /// <summary>
        /// Gets the or add.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <typeparam name="T1">Type of additional paremter</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="key">The key.</param>
        /// <param name="t1">Additional paremter.</param>
        /// <param name="t2">Additional paremter.</param>
        /// <param name="factoryMethod">The factory method.</param>
        /// <param name="created">Object was created or took from dictionary</param>
        /// <returns></returns>
        public static TValue GetOrAdd<TKey, TValue, T1, T2>(this IDictionary<TKey, TValue> source, TKey key, T1 t1, T2 t2,
                                                            Func<TKey, T1, T2, TValue> factoryMethod, out bool created)
        {
            // False on a hit or when the factory yields default(TValue).
            created = false;

            TValue actual;

            if (source.TryGetValue(key, out actual))
                return actual;
            
			// t1 and t2 affect only a newly created value, never which entry is looked up or
			// returned on a hit.
			actual = factoryMethod(key, t1, t2);

			TValue defaultValue = default(TValue);
			// Not storing default values keeps the rule shared by all overloads: a key never maps
			// to default(TValue) through these methods.
			if (Equals(defaultValue, actual)) return actual;

            created = true;

            // ReSharper disable PossibleNullReferenceException
			source[key] = defaultValue = actual;
			// ReSharper restore PossibleNullReferenceException

		    return defaultValue;
        }
	}
}
