/*
 * Exposes a Java map-marker cluster to C# as an interface with three read-only properties, each
 * tied by its Register attribute to a Java getter and to a handler on IClusterInvoker; warning
 * 1591 about missing XML docs is switched off for the file.
 */
#pragma warning disable 1591

namespace Com.Google.Maps.Android.Clustering {
	[global::Android.Runtime.Register ("com/google/maps/android/clustering/Cluster", "", "Com.Google.Maps.Android.Clustering.IClusterInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.google.maps.android.clustering.ClusterItem"})]
	public interface ICluster : global::Android.Runtime.IJavaObject {

		global::System.Collections.ICollection Items {
			[global::Android.Runtime.Register ("getItems", "()Ljava/util/Collection;", "GetGetItemsHandler:Com.Google.Maps.Android.Clustering.IClusterInvoker, GoogleMapsUtility")]
			get;
		}

		global::Android.Gms.Maps.Model.LatLng Position {
			[global::Android.Runtime.Register ("getPosition", "()Lcom/google/android/gms/maps/model/LatLng;", "GetGetPositionHandler:Com.Google.Maps.Android.Clustering.IClusterInvoker, GoogleMapsUtility")]
			get;
		}

		int Size {
			[global::Android.Runtime.Register ("getSize", "()I", "GetGetSizeHandler:Com.Google.Maps.Android.Clustering.IClusterInvoker, GoogleMapsUtility")]
			get;
		}

	}
}
#pragma warning restore 1591
