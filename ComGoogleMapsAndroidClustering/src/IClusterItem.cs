/*
 * Binds the Java ClusterItem interface, a single clusterable map point, to C#; its position, title
 * and snippet getters become read-only properties, with IClusterItemInvoker named to carry the
 * calls.
 */
#pragma warning disable 1591

namespace Com.Google.Maps.Android.Clustering {
	[global::Android.Runtime.Register ("com/google/maps/android/clustering/ClusterItem", "", "Com.Google.Maps.Android.Clustering.IClusterItemInvoker")]
	public interface IClusterItem : global::Android.Runtime.IJavaObject {

		global::Android.Gms.Maps.Model.LatLng Position {
			[global::Android.Runtime.Register ("getPosition", "()Lcom/google/android/gms/maps/model/LatLng;", "GetGetPositionHandler:Com.Google.Maps.Android.Clustering.IClusterItemInvoker, GoogleMapsUtility")]
			get;
		}

		string Snippet {
			// The JNI signature ()Ljava/lang/String; marks a Java method that takes no arguments
			// and returns a Java String, surfaced here as a C# string.
			[global::Android.Runtime.Register ("getSnippet", "()Ljava/lang/String;", "GetGetSnippetHandler:Com.Google.Maps.Android.Clustering.IClusterItemInvoker, GoogleMapsUtility")]
			get;
		}

		string Title {
			[global::Android.Runtime.Register ("getTitle", "()Ljava/lang/String;", "GetGetTitleHandler:Com.Google.Maps.Android.Clustering.IClusterItemInvoker, GoogleMapsUtility")]
			get;
		}

	}
}
#pragma warning restore 1591
