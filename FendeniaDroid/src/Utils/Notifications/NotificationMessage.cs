/*
 * Turns a string-keyed push payload into a NotificationMessage holding a numeric type, a sequence
 * number, an optional barcode or text and a green flag. The TYPE_ constants name the values the
 * type field is compared against.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Fendenia.Droid;
using System;
using System.Collections.Generic;
using Fendenia.Resx;
using Fendenia.Utils;
using Java.Net;
using Android.Net;
using Fendenia.Droid.Utils;
using Fendenia.Models.Db;
using AndroidX.Core.App;

namespace Fendenia.Droid.Utils.Notifications
{
	public class NotificationMessage
	{
		const string TAG = "NotificationMessage";

		public const int TYPE_UNDEFINED = 0;
		public const int TYPE_BARCODE = 1;
		public const int TYPE_TESTO_LIBERO = 2;
		public const int TYPE_SYNC_CONNETTORE = 3;
		public const int TYPE_SYNC_TABELLE = 4;
		public const int TYPE_RILOCALIZZAZIONE = 5;
		public const int TYPE_REGISTER = 6;

		public int type;
		public long sequence;

		public string barcode;

		public string text;

		public bool isGreenAdv;

		/// <summary>
		/// Without a "type" key the constructor returns at once, leaving type at TYPE_UNDEFINED,
		/// sequence at 0 and barcode and text null. A non-numeric type or sequence makes Parse
		/// throw, while an unparsable isGreenAdv is silently ignored.
		/// </summary>
		public NotificationMessage(IDictionary<string, string> data)
		{
			type = TYPE_UNDEFINED;

			if (!data.ContainsKey("type"))
				return;

			var strType = data["type"];
			if (!string.IsNullOrWhiteSpace(strType))
			{
				type = Int32.Parse(strType);
			}

			// A missing or blank sequence falls back to the current Unix time in milliseconds.
			if (!data.ContainsKey("sequence"))
				sequence = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			else
			{
				var strSequence = data["sequence"];
				if (!string.IsNullOrWhiteSpace(strSequence))
				{
					sequence = Int64.Parse(strSequence);
				} else
				{
					sequence = DateTimeOffset.Now.ToUnixTimeMilliseconds();
				}
			}

			if (data.ContainsKey("barcode"))
			{
				barcode = data["barcode"];
			}

			if (data.ContainsKey("text"))
			{
				text = data["text"];
			}

			if (data.ContainsKey("isGreenAdv"))
			{
				bool bOut;
				// bool.TryParse accepts "true" or "false" in any letter case; any other value
				// leaves isGreenAdv at its default false.
				if (bool.TryParse(data["isGreenAdv"], out bOut))
				{
					isGreenAdv = bOut;
				}
			}

		}
	}
}
