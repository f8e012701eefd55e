/*
 * Tracks, per feature URI, which users were seen within the last DELAY_TIME seconds, and rejects a
 * check once a feature's user limit is exceeded. The constructor creates the WELRALIX performance
 * counter category if it is missing. Each URI then gets a lazily created FeatureUsing, a
 * dictionary from user to last-seen time that copies its size into a writable performance counter
 * named after that URI.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using log4net;


namespace Welralix.Licensing
{
	/// <summary>
	/// Ведение счетчика лицензиатов.
	/// </summary>
	internal class LicensingCounter
	{
		//Задержка времени ожидания для пользователя, не вошедшего в систему.
		private const int DELAY_TIME = 150;

		private const string CategoryName = "WELRALIX";
		private const string CategoryHelp = "";
		private const string CounterName = "UserCount";

		private PerformanceCounter counter;
		private Dictionary<string, FeatureUsing> usings = new Dictionary<string, FeatureUsing>();

		public LicensingCounter()
		{
			if (!PerformanceCounterCategory.Exists(CategoryName))
			{
				CounterCreationData counterData = new CounterCreationData();
				counterData.CounterType = PerformanceCounterType.NumberOfItems32;
				counterData.CounterName = CounterName;

				CounterCreationDataCollection counters = new CounterCreationDataCollection();
				counters.Add(counterData);

				PerformanceCounterCategory.Create(CategoryName, CategoryHelp, PerformanceCounterCategoryType.SingleInstance, counters);
			}
		}

		/// <summary>
		/// Занесение пользователя и проверка на максимальное количество пользователей.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="featureUri"></param>
		/// <param name="maxUserCount"></param>
		public void CheckLicensiat(string user, string featureUri, int maxUserCount)
		{
			getFeatureUsing(featureUri).CheckUser(user, maxUserCount);
		}

		public int GetUserCount(string featureUri)
		{
			// This count includes stale users until a later CheckUser removes them.
			return getFeatureUsing(featureUri).Count;
		}

		/// <summary>
		/// Creates and caches one tracker per URI on first use, so later calls for the same URI
		/// share its users.
		/// </summary>
		private FeatureUsing getFeatureUsing(string feature)
		{
			FeatureUsing usg;
			if (!usings.TryGetValue(feature, out usg))
			{
				usg = new FeatureUsing(feature);
				usings.Add(feature, usg);
			}

			return usg;
		}

		private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Использование возможности.
		/// </summary>
		class FeatureUsing : Dictionary<string, DateTime>
		{
			private readonly string featureUri;
			private PerformanceCounter counter;
			private DateTime prev = DateTime.Now;

			public FeatureUsing(string featureUri)
			{
				this.featureUri = featureUri;
				this.counter = new PerformanceCounter(CategoryName, featureUri, false);
			}

			public void CheckUser(string user, int maxUserCount)
			{
				// Publishes the size before the user is added. A maxUserCount of -1 means no
				// limit, and a null user only refreshes the counter.
				counter.RawValue = Count;
				
				if (maxUserCount == -1) return;
				if (user == null) return;

				this[user] = DateTime.Now;
				// Expired users are removed only when the limit is exceeded or 150 seconds have
				// passed since the last removal. With a limit of 2, if A arrives at 0 s, B at 10 s
				// and C at 200 s, there are 3 users, entries older than 50 s are dropped and only
				// C remains. If C arrives at 20 s instead, all three stay, the check throws and C
				// stays recorded.
				if (Count > maxUserCount || prev.AddSeconds(DELAY_TIME) < DateTime.Now)
				{
					prev = DateTime.Now;
					clearOld(DateTime.Now.AddSeconds(-DELAY_TIME));
				}
				if (Count > maxUserCount)
				{
					log.DebugFormat("Слишком много пользователей.");
					throw new ApplicationException(string.Format("Слишком много пользователей."));
				}
			}

			private void clearOld(DateTime expiredDate)
			{
				List<string> forRemove = new List<string>();
				foreach (KeyValuePair<string, DateTime> item in this)
				{
					if (item.Value < expiredDate)
						forRemove.Add(item.Key);
				}
				foreach (string item in forRemove)
				{
					log.DebugFormat("Удаление старого пользователя {0}", item);
					this.Remove(item);
				}

				counter.RawValue = Count;
			}
		}
	}
}
