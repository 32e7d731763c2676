/*
 * Registers the app's four Android notification channels, then builds and posts notifications for
 * barcode updates, push communications, free text messages and calendar events. Each public Show
 * method gets the NotificationManager and re-registers its own channel, so posting works even if
 * CreateNotificationChannels never ran. It then builds a NotificationCompat notification whose tap
 * opens MainActivity with extras describing the payload, and posts it under a fixed tag and a
 * per-kind id. Below API 26 channel creation is skipped, and priority, sound and vibration are set
 * on each builder instead. Exceptions in the Show methods and in CreateNotificationChannels are
 * logged and reported instead of propagating; EnableCalendarNotificationChannel has no such guard.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using Fendenia.Droid;
using Fendenia.Droid.Utils;
using Fendenia.Models.Db;
using Fendenia.Resx;
using Fendenia.Utils;

namespace Fendenia.Droid.Utils.Notifications
{
    public class NotitifcationUtils
    {
		/// <summary>
		/// Android stores each channel, together with the user's settings for it, under its id.
		/// Changing one of these strings registers a new channel rather than renaming the old one.
		/// </summary>
		internal readonly static string NOTIF_CHANNEL_BARCODE = "fendenia_barcode";
		internal readonly static string NOTIF_CHANNEL_PUSHCOMM = "fendenia_push_comm";
		internal readonly static string NOTIF_CHANNEL_TEXT = "fendenia_text";
		internal readonly static string NOTIF_CHANNEL_CALENDAR = "fendenia_calendar_alarm";

		private const string TAG = "NotitifcationUtils";
		public const string KEY_PUSH_BARCODE = "barcode";
		public const int NOTIF_REQUEST_PUSHCOMM = 2;
		public const string KEY_PUSH_COMMS = "pushcomms-refresh";
		public const string KEY_PUSH_COMM_GREEN = "isgreen";
		public const int NOTIF_REQUEST_TEXT = 3;
		public const string KEY_PUSH_TEXT = "text";
		public const int NOTIF_REQUEST_CALENDAR = 4;
		public const string KEY_CALENDAR_EVENT = "calendar-event-id";
		public const string KEY_CALENDAR_BIN = "calendar-bin-id";

		/// <summary>
		/// All four channels are registered in sequence inside a single try, so an exception in one
		/// creator skips the ones after it. The failure is logged and reported, never rethrown.
		/// </summary>
		public static void CreateNotificationChannels(Context ctx)
		{
			try
			{
				NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService(Context.NotificationService)!;

				CreateBarcodeNotificationChannel(notificationManager);
				CreatePushCommunicationsChannel(notificationManager);
				CreateTextNotificationChannel(notificationManager);
				CreateCalendarNotificationChannel(notificationManager);

			}
			catch (Exception e)
			{
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "CreateNotifChannels", e.ToString());
				FirebaseExceptionLogger.LogException(e);
			}
		}

		private static void CreateBarcodeNotificationChannel(NotificationManager nm)
		{
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            { // Notification Channel is not supported prior API level 26
                return;
            }
			string name = AppResources.notif_barcode_channel_name;
            string description = AppResources.notif_barcode_channel_desc;
			// Default importance here; the text channel uses Low and the calendar channel Max,
			// which sets how intrusively each kind is shown on API 26 and later.
			NotificationChannel channel = new NotificationChannel(NOTIF_CHANNEL_BARCODE, name, NotificationImportance.Default);
			channel.Description = description;
			channel.EnableVibration(true);
			channel.EnableLights(true);
			channel.LockscreenVisibility = NotificationVisibility.Public;
			// Build channel sound
			Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
			channel.SetSound(defaultSoundUri, null);
			// Register notification channel
			nm.CreateNotificationChannel(channel);
		}

		private static void CreatePushCommunicationsChannel(NotificationManager nm)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{ // Notification Channel is not supported prior API level 26
				return;
			}
			string name = AppResources.notif_push_comm_channel_name;
			string description = AppResources.notif_push_comm_channel_desc;
			NotificationChannel channel = new NotificationChannel(NOTIF_CHANNEL_PUSHCOMM, name, NotificationImportance.Default);
			channel.Description = description;
			channel.EnableVibration(true);
			channel.EnableLights(true);
			channel.LockscreenVisibility = NotificationVisibility.Public;
			// Build channel sound
			Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
			channel.SetSound(defaultSoundUri, null);
			// Register notification channel
			nm.CreateNotificationChannel(channel);
		}

		private static void CreateTextNotificationChannel(NotificationManager nm)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{ // Notification Channel is not supported prior API level 26
				return;
			}
			string name = AppResources.notif_msg_channel_name;
			string description = AppResources.notif_msg_channel_desc;
			NotificationChannel channel = new NotificationChannel(NOTIF_CHANNEL_TEXT, name, NotificationImportance.Low);
			channel.Description = description;
			channel.EnableVibration(true);
			channel.EnableLights(true);
			channel.LockscreenVisibility = NotificationVisibility.Public;
			// Build channel sound
			Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
			channel.SetSound(defaultSoundUri, null);
			// Register notification channel
			nm.CreateNotificationChannel(channel);
		}

		private static void CreateCalendarNotificationChannel(NotificationManager nm)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{ // Notification Channel is not supported prior API level 26
				return;
			}
			string name = AppResources.notif_calendar_alarm_channel_name;
			string description = AppResources.notif_calendar_alarm_channel_desc;
			// Max is also the importance EnableCalendarNotificationChannel restores when the
			// channel is re-enabled.
			NotificationChannel channel = new NotificationChannel(NOTIF_CHANNEL_CALENDAR, name, NotificationImportance.Max);
			channel.Description = description;
			channel.EnableVibration(true);
			channel.EnableLights(true);
			channel.LockscreenVisibility = NotificationVisibility.Public;
			// Build channel sound
			Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
			channel.SetSound(defaultSoundUri, null);
			// Register notification channel
			nm.CreateNotificationChannel(channel);
		}

		/// <summary>
		/// Changes the importance of the already registered calendar channel: enabled is the Max it
		/// is created with, disabled is None.
		/// </summary>
		public static void EnableCalendarNotificationChannel(Context ctx, bool enable) {
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{ // Notification Channel is not supported prior API level 26
				return;
			}
			NotificationManager nm = (NotificationManager)ctx.GetSystemService(Context.NotificationService)!;
			// The calendar channel must already be registered. Otherwise the lookup yields null,
			// setting Importance throws, and nothing in this method catches it.
			NotificationChannel channel = nm.GetNotificationChannel(NOTIF_CHANNEL_CALENDAR)!;
			if (!enable)
			{
				channel.Importance = NotificationImportance.None; // Disable
			} else
			{
				channel.Importance = NotificationImportance.Max; // Enable
			}
			// Handing the modified channel back to CreateNotificationChannel is how the importance
			// change is submitted for the existing id.
			nm.CreateNotificationChannel(channel);
		}

		/// <summary>
		/// Posts one notification per barcode under the tag "barcode". A later message whose
		/// barcode maps to the same id replaces the earlier notification instead of adding one.
		/// msg.barcode must be non-null: its Length is read first, and the resulting exception is
		/// only logged.
		/// </summary>
		public static void ShowBarcodeNotification(Context ctx, NotificationMessage msg)
		{
			try
			{
				NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService(Context.NotificationService)!;

				CreateBarcodeNotificationChannel(notificationManager);

				int notifId;
				// Longer barcodes are parsed as ulong and masked to their low 31 bits, giving a
				// non-negative int id. Example: "123456789012" has low 32 bits 3197704724;
				// clearing bit 31 gives 1050221076. A failed parse leaves 0.
				if (msg.barcode.Length > 10)
				{
					ulong barcode = 0;
					ulong.TryParse(msg.barcode, out barcode);
					notifId = (int)(barcode & 0x7FFFFFFF);
				}
				else
				{
					int barcode = 0;
					// Up to 10 characters are parsed as int. Non-numeric text, or a value past
					// int.MaxValue such as "9999999999", leaves 0, so all such barcodes share id
					// 0.
					int.TryParse(msg.barcode, out barcode);
					notifId = barcode;
				}

				Notification notification = CreateBarcodeNotification(ctx, msg, notifId);
				notificationManager.Notify(KEY_PUSH_BARCODE, notifId, notification);

			}
			catch (Exception e)
			{
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "ShowBarcodeNotification", e.ToString());
				FirebaseExceptionLogger.LogException(e);
			}
		}

		private static Notification CreateBarcodeNotification(Context ctx, NotificationMessage msg, int notifId)
		{
			Intent intent = new Intent(ctx, typeof(MainActivity));
			// With ClearTop and SingleTop, a MainActivity already on top receives the intent as a
			// new intent instead of a second instance being started.
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
			intent.PutExtra(KEY_PUSH_BARCODE, msg.barcode);

			// The request code is the notification id, so each barcode gets its own PendingIntent.
			// With UpdateCurrent, a repeat of the same barcode refreshes the extras of the
			// existing one.
			PendingIntent pendingIntent = PendingIntent.GetActivity(ctx, notifId /* Request code */, intent,
				PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			Bitmap largeIcon = BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.fendenia_login);
			var notificationBuilder = new NotificationCompat.Builder(ctx, NOTIF_CHANNEL_BARCODE)
				.SetContentIntent(pendingIntent)
				.SetAutoCancel(true)
				.SetSmallIcon(Resource.Drawable.ic_notification)
				.SetLargeIcon(largeIcon);
			// Below API 26 there are no channels, so priority, vibration and sound are set on each
			// notification instead.
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				notificationBuilder.SetPriority(NotificationCompat.PriorityMax);
				notificationBuilder.SetDefaults((int)(NotificationDefaults.Vibrate | NotificationDefaults.Sound));
			}
			string contentTitle = AppResources.notif_barcode_aggiornato;
			// From API 24 the system header already shows the app name, so the title carries the
			// localized text. Before that, the title is the app name and the text combines both
			// parts.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				notificationBuilder.SetContentTitle(contentTitle);
				notificationBuilder.SetContentText(msg.barcode);
			} else
			{
				notificationBuilder.SetContentTitle("Fendenia");
				notificationBuilder.SetContentText(contentTitle + " " + msg.barcode);
			}
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				notificationBuilder.SetCategory("msg");
				notificationBuilder.SetVisibility(NotificationCompat.VisibilityPublic);
				// The hex string parses to an int whose top byte, the alpha byte, is zero; it is
				// passed as the accent color.
				int colorFromHex = Int32.Parse("61AD8A", NumberStyles.HexNumber);
				notificationBuilder.SetColor(colorFromHex);
			}

			return notificationBuilder.Build();
		}


		public static void ShowPushCommunicationNotification(Context ctx, NotificationMessage msg)
		{
			try
			{
				NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService(Context.NotificationService)!;

				CreatePushCommunicationsChannel(notificationManager);

				// The id is 20 for green messages and 21 otherwise. At most two push-communication
				// notifications exist under the tag "pushcomm", and a newer one of the same kind
				// replaces the older.
				int notifId = 20;
				if (msg.isGreenAdv)
				{
					notifId += 0;
				} else
				{
					notifId += 1;
				}
                Notification notification = CreatePushCommunicationNotification(ctx, msg, notifId);
				notificationManager.Notify("pushcomm", notifId, notification);

			}
			catch (Exception e)
			{
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "ShowPushCommunicationNotification", e.ToString());
				FirebaseExceptionLogger.LogException(e);
			}
		}

		private static Notification CreatePushCommunicationNotification(Context ctx, NotificationMessage msg, int notifId)
		{
			Intent intent = new Intent(ctx, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
			// The extras tell MainActivity to refresh communications and whether the green kind
			// was tapped. The request code 20 or 21 keeps the two kinds' PendingIntents and extras
			// apart.
			intent.PutExtra(KEY_PUSH_COMMS, true);
			intent.PutExtra(KEY_PUSH_COMM_GREEN, msg.isGreenAdv);
			
			PendingIntent pendingIntent = PendingIntent.GetActivity(ctx, notifId /* Request code */, intent,
				PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			Bitmap largeIcon = BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.fendenia_icon_auguri);
			var notificationBuilder = new NotificationCompat.Builder(ctx, NOTIF_CHANNEL_PUSHCOMM)
				.SetContentIntent(pendingIntent)
				.SetAutoCancel(true)
				.SetSmallIcon(Resource.Drawable.ic_notification)
				.SetLargeIcon(largeIcon);
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				notificationBuilder.SetPriority(NotificationCompat.PriorityMax);
				notificationBuilder.SetDefaults((int)(NotificationDefaults.Vibrate | NotificationDefaults.Sound));
			}
			string contentTitle = AppResources.notif_push_comm_new;
			// From API 24 only a title is set; the content text is used only on older versions.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				notificationBuilder.SetContentTitle(contentTitle);
			}
			else
			{
				notificationBuilder.SetContentTitle("Fendenia");
				notificationBuilder.SetContentText(contentTitle);
			}
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				notificationBuilder.SetCategory("msg");
				notificationBuilder.SetVisibility(NotificationCompat.VisibilityPublic);
				int colorFromHex = Int32.Parse("61AD8A", NumberStyles.HexNumber);
				notificationBuilder.SetColor(colorFromHex);
			}

			return notificationBuilder.Build();
		}


		public static void ShowTextNotification(Context ctx, NotificationMessage msg)
		{
			try
			{
				NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService(Context.NotificationService)!;

				CreateTextNotificationChannel(notificationManager);

				Notification notification = CreateTextNotification(ctx, msg);
				// The long sequence is cast to int in an unchecked context, which keeps its low 32
				// bits (e.g. 4294967297 becomes 1). Messages with distinct sequences therefore
				// usually stack rather than replace each other.
				notificationManager.Notify(KEY_PUSH_TEXT, (int)msg.sequence, notification);

			}
			catch (Exception e)
			{
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "ShowTextNotification", e.ToString());
				FirebaseExceptionLogger.LogException(e);
			}
		}

		private static Notification CreateTextNotification(Context ctx, NotificationMessage msg)
		{
			Intent intent = new Intent(ctx, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
			intent.PutExtra(KEY_PUSH_TEXT, msg.text);

			// Every text notification uses the same request code, NOTIF_REQUEST_TEXT, unlike
			// barcode and push-communication ones, which pass their notification id.
			PendingIntent pendingIntent = PendingIntent.GetActivity(ctx, NOTIF_REQUEST_TEXT /* Request code */, intent,
				PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			Bitmap largeIcon = BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.fendenia_icon_auguri);
			var notificationBuilder = new NotificationCompat.Builder(ctx, NOTIF_CHANNEL_TEXT)
				.SetContentIntent(pendingIntent)
				.SetAutoCancel(true)
				.SetSmallIcon(Resource.Drawable.ic_notification)
				.SetLargeIcon(largeIcon);
			// Low priority mirrors the Low importance of the text channel on versions without
			// channels.
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				notificationBuilder.SetPriority(NotificationCompat.PriorityLow);
				notificationBuilder.SetDefaults((int)(NotificationDefaults.Vibrate | NotificationDefaults.Sound));
			}
			if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				var contentTitle = AppResources.notif_msg_new;
				notificationBuilder.SetContentTitle(contentTitle);
				notificationBuilder.SetContentText(msg.text);
				// BigTextStyle shows the whole message when expanded, while the content text is
				// truncated to one line.
				notificationBuilder.SetStyle(new NotificationCompat.BigTextStyle().BigText(msg.text));
			} else
			{
				var contentTitle = AppResources.notif_msg;
				notificationBuilder.SetContentTitle("Fendenia");
				notificationBuilder.SetContentText(contentTitle + " " + msg.text);
				// Before API 24 the expanded text gets a literal prefix instead of a localized
				// resource.
				notificationBuilder.SetStyle(new NotificationCompat.BigTextStyle().BigText("Messaggio " + msg.text));
			}
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				notificationBuilder.SetCategory("msg");
				notificationBuilder.SetVisibility(NotificationCompat.VisibilityPublic);
				int colorFromHex = Int32.Parse("61AD8A", NumberStyles.HexNumber);
				notificationBuilder.SetColor(colorFromHex);
			}

			return notificationBuilder.Build();
		}

		public static void ShowCalendarNotification(Context ctx, int eventId)
		{
			try
			{
				// Nothing is posted when the event is not found in RlmDb or its bin has
				// notifications turned off. A null bin throws here and is only logged.
				var evt = RlmDb.getInstance().Find<RlmCalendarEntry>(eventId);
				if (evt == null) {
					return;
				}
				if (!evt.bin.notifEnabled)
				{
					return;
				}
				NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService(Context.NotificationService)!;
				CreateCalendarNotificationChannel(notificationManager);

				Notification? notification = CreateCalendarNotification(ctx, eventId);
				if (notification != null) {
					// The notification id is the entry's calendarEntryId under the tag "cal", so a
					// new alarm for the same entry replaces the previous one.
					notificationManager.Notify("cal", evt.calendarEntryId, notification!);
				}
				

			}
			catch (Exception e)
			{
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "ShowCalendarNotification", e.ToString());
				FirebaseExceptionLogger.LogException(e);
			}
		}

		private static Notification? CreateCalendarNotification(Context ctx, int eventId)
		{
			// The event is looked up again here; a missing event yields null, which
			// ShowCalendarNotification checks before posting.
			var evt = RlmDb.getInstance().Find<RlmCalendarEntry>(eventId);

			if (evt == null)
			{
				return null;
			}

			Intent intent = new Intent(ctx, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
			// MainActivity receives both the event id and its bin id. The fixed request code
			// NOTIF_REQUEST_CALENDAR means all calendar notifications share one PendingIntent
			// slot.
			intent.PutExtra(KEY_CALENDAR_EVENT, eventId);
			intent.PutExtra(KEY_CALENDAR_BIN, evt.binId);

			PendingIntent pendingIntent = PendingIntent.GetActivity(ctx, NOTIF_REQUEST_CALENDAR /* Request code */, intent,
				PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			var notificationBuilder = new NotificationCompat.Builder(ctx, NOTIF_CHANNEL_CALENDAR)
				.SetContentIntent(pendingIntent)
				.SetAutoCancel(true)
				.SetSmallIcon(Resource.Drawable.ic_notification);
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				notificationBuilder.SetPriority(NotificationCompat.PriorityMax);
				notificationBuilder.SetDefaults((int)(NotificationDefaults.Vibrate | NotificationDefaults.Sound));
			}
			var isSpecial = evt.bin.isSpecial;
			var binName = evt.bin.desc;
			string message;
			var startWeekDay = CalendarDateUtils.TranslateWeekDay(evt.start.LocalDateTime);
			var endWeekDay = CalendarDateUtils.TranslateWeekDay(evt.end.LocalDateTime);
			// HH is the 24-hour clock, so an event starting at half past eight in the evening
			// shows as 20:30.
			var startCompactTime = evt.start.LocalDateTime.ToString("HH:mm");
			var endCompactTime = evt.end.LocalDateTime.ToString("HH:mm");
			// For special bins, whether startStr and endStr are blank picks the wording. Only a
			// start gives "weekday special_1 time"; only an end gives the end weekday with
			// special_2 and the end time; both give special_3 … special_4 spanning the two;
			// neither gives the start weekday alone.
			if (isSpecial)
			{
				if (!string.IsNullOrWhiteSpace(evt.startStr) && string.IsNullOrWhiteSpace(evt.endStr))
				{
					message = startWeekDay + " " + AppResources.notif_calendar_special_1 + " " + startCompactTime;

				}
				else if (string.IsNullOrWhiteSpace(evt.startStr) && !string.IsNullOrWhiteSpace(evt.endStr))
				{
					message = endWeekDay + " " + AppResources.notif_calendar_special_2 + " " + endCompactTime;

				}
				else if (!string.IsNullOrWhiteSpace(evt.startStr) && !string.IsNullOrWhiteSpace(evt.endStr))
				{
					message = AppResources.notif_calendar_special_3 + " " + startWeekDay + " " + startCompactTime + " " + AppResources.notif_calendar_special_4 + " " + endWeekDay + " " + endCompactTime;
				}
				else
				{
					message = startWeekDay;

				}
			}
			else
			{
				// For ordinary bins the start wording is the default. The end wording is used only
				// when startStr is blank and endStr is not. The times always come from evt.start
				// and evt.end, whatever the strings hold.
				var startStr = startWeekDay + " " + startCompactTime;
				var endStr = endWeekDay + " " + endCompactTime;
				message = AppResources.notif_calendar_start_1 + " > " + startStr;
				if (!string.IsNullOrWhiteSpace(evt.startStr))
				{
					message = AppResources.notif_calendar_start_1 + " > " + startStr;
				}
				else if (!string.IsNullOrWhiteSpace(evt.endStr))
				{
					message = AppResources.notif_calendar_end + " > " + endStr;
				}
			}

			// The title is the bin's description, and the same message fills both the collapsed
			// text and the expanded BigTextStyle.
			notificationBuilder.SetContentTitle(binName);
			notificationBuilder.SetContentText(message);
			notificationBuilder.SetStyle(new NotificationCompat.BigTextStyle().BigText(message));
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				notificationBuilder.SetCategory("event");
				notificationBuilder.SetVisibility(NotificationCompat.VisibilityPublic);
				int colorFromHex = Int32.Parse("61AD8A", NumberStyles.HexNumber);
				notificationBuilder.SetColor(colorFromHex);
			}

			try
			{
				// The bin's stored icon bytes are decoded, drawn on a circle of the bin's color
				// and scaled square. A null byte array, or any other exception in this block,
				// drops to the fallback icon below.
				var bytes = evt.bin.icon;
				var ogBitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
				var colHex = evt.bin.color;
				var colBitmap = UiUtils.FillBitmapBackgroundCircle(ogBitmap!, colHex);
				float bitmapSizeMultiplier = UiUtils.GetDeviceDensityMultiplier(ctx);
				// The icon side is 64 scaled by the device density multiplier. For example, a
				// multiplier of 3 gives a 192 by 192 bitmap, scaled without filtering.
				int binIconSize = (int)(64 * bitmapSizeMultiplier);
				var scBitmap = Bitmap.CreateScaledBitmap(colBitmap, binIconSize, binIconSize, false);
				notificationBuilder.SetLargeIcon(scBitmap);
			}
			catch (Exception e)
			{
				// The failure is still logged and reported, but the notification is built anyway
				// with the bundled calendar image as its large icon.
				Logger.Log(Logger.LogSeverity.ERROR, TAG, "CreateCalendarNotification", e.ToString());
				FirebaseExceptionLogger.LogException(e);
				//deafult fallback icon
				var largeIcon = BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.fendenia_calendar_big);
				notificationBuilder.SetLargeIcon(largeIcon);
			}

			return notificationBuilder.Build();
		}
	}
}
