// Stand-in for Xamarin.Forms.GoogleMaps.Clustering (namespace Xamarin.Forms.GoogleMaps.Clustering):
// a map whose pins the platform groups into clusters. Nothing is drawn here; the options are kept
// and Cluster() requests are counted for the phone host.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps.Clustering
{
    public enum ClusterAlgorithm
    {
        NonHierarchicalDistanceBased,
        GridBased,
        VisibleNonHierarchicalDistanceBased
    }

    public class ClusterOptions
    {
        public ClusterOptions()
        {
            Algorithm = ClusterAlgorithm.NonHierarchicalDistanceBased;
            EnableBuckets = true;
            Buckets = new[] { 10, 50, 100, 200, 1000 };
            BucketColors = new[]
            {
                Color.FromHex("#0099cc"), Color.FromHex("#669900"), Color.FromHex("#ff8800"),
                Color.FromHex("#cc0000"), Color.FromHex("#9933cc")
            };
        }

        public ClusterAlgorithm Algorithm { get; set; }

        public bool EnableBuckets { get; set; }

        public int[] Buckets { get; private set; }

        public Color[] BucketColors { get; private set; }

        public void SetBuckets(Dictionary<int, Color> buckets)
        {
            Buckets = buckets.Keys.ToArray();
            BucketColors = buckets.Values.ToArray();
        }
    }

    public class ClusteredMap : Map
    {
        public static readonly BindableProperty ClusterOptionsProperty =
            BindableProperty.Create(nameof(ClusterOptions), typeof(ClusterOptions), typeof(ClusteredMap), default(ClusterOptions));

        public ClusteredMap()
        {
            ClusterOptions = new ClusterOptions();
        }

        public ClusterOptions ClusterOptions
        {
            get => (ClusterOptions)GetValue(ClusterOptionsProperty);
            set => SetValue(ClusterOptionsProperty, value);
        }

        // For the phone host: how many times the pins were (re)clustered.
        public int ClusterCount { get; private set; }

        public void Cluster()
        {
            ClusterCount++;
        }
    }
}
