/*
 * Gives the scene a static current manager that owns one ES2Prefs file, created on first use from
 * prefsFileName. Preference<T> reads its key through current.prefs once and caches the result;
 * setting it writes only a changed value and then raises ValueChanged. current must be set by
 * Awake before any Preference is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelnoNor.Utils
{
	public class BaseDataManager : MonoBehaviour
	{
		public static BaseDataManager current;

		public string prefsFileName = "prefs";

		private ES2Prefs _prefs;

		protected ES2Prefs prefs
		{
			get { return _prefs ?? (_prefs = new ES2Prefs(prefsFileName, ES2Prefs.EncryptionType.None)); }
		}

		protected virtual void Awake()
		{
			current = this;
		}

		public sealed class Preference<T>
		{
			public readonly string Key;
			private readonly T _defaultValue;
			private bool _hasCachedValue;
			private T _cachedValue;

			public Preference(string key, T defaultValue)
			{
				Key = key;
				_defaultValue = defaultValue;
			}

			private static ES2Prefs prefs
			{
				get { return current.prefs; }
			}

			public T Value
			{
				get
				{
					if (!_hasCachedValue)
					{
						_cachedValue = prefs.Get(Key, _defaultValue);
						_hasCachedValue = true;
					}
					return _cachedValue;
				}
				set
				{
					// Reading Value here fills the cache first, so setting the value it already
					// holds skips both the write and the event.
					if (EqualityComparer<T>.Default.Equals(Value, value))
						return;
					prefs.Set(Key, value);
					_cachedValue = value;
					if (ValueChanged != null) ValueChanged();
				}
			}

			public event Action ValueChanged;
		}
	}

	public class ReadOnlyAttribute : PropertyAttribute
	{
	}
}
