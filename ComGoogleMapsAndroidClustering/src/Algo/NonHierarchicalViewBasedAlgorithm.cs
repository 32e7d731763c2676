/*
 * Exposes a Java map-clustering algorithm class to .NET code, with clustering sized to a screen
 * area and driven by camera changes. Managed calls are forwarded through JNI to the matching Java
 * methods. When Java calls these methods on an object whose managed type overrides them, static
 * native callbacks route the call back into the managed override. All lookups share the static
 * `_members` table, which ties the Java class name to this managed type. The public constructor
 * creates the Java instance unless a handle already exists.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Google.Maps.Android.Clustering.Algo
{
    [Register("com/google/maps/android/clustering/algo/NonHierarchicalViewBasedAlgorithm", DoNotGenerateAcw = true)]
    [JavaTypeParameters(new string[] { "T extends com.google.maps.android.clustering.ClusterItem" })]
    public class NonHierarchicalViewBasedAlgorithm :
        global::Com.Google.Maps.Android.Clustering.Algo.NonHierarchicalDistanceBasedAlgorithm,
        global::Com.Google.Maps.Android.Clustering.Algo.IScreenBasedAlgorithm,
        global::Android.Gms.Maps.GoogleMap.IOnCameraChangeListener
    {
        // `new` hides the base class's `class_ref`, so code using this type gets this Java class's
        // JNI handle rather than the base class's.
        internal static new IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;

        // Method lookups by name and signature are resolved against this Java class, so the class
        // path here must match the one in the `Register` attribute.
        static readonly JniPeerMembers _members = new XAPeerMembers("com/google/maps/android/clustering/algo/NonHierarchicalViewBasedAlgorithm", typeof(NonHierarchicalViewBasedAlgorithm));

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IntPtr ThresholdClass {
            // Returns the same class handle as `class_ref`, read from the shared peer table.
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        // Wraps an already existing Java object; `transfer` states how ownership of the incoming
        // JNI reference is handled.
        protected NonHierarchicalViewBasedAlgorithm(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.google.maps.android.clustering.algo']/class[@name='NonHierarchicalViewBasedAlgorithm']/constructor[@name='NonHierarchicalViewBasedAlgorithm' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
        [Register(".ctor", "(II)V", "")]
        public unsafe NonHierarchicalViewBasedAlgorithm(int screenWidth, int screenHeight) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A nonzero handle means a Java object is already bound to this wrapper, and creating
            // a second one would orphan it.
            if (Handle != IntPtr.Zero)
                return;

            // The arguments are stack-allocated in the order the "(II)V" signature expects, so
            // width must come first and height second.
            JniArgumentValue* __args = stackalloc JniArgumentValue[2];
            __args[0] = new JniArgumentValue(screenWidth);
            __args[1] = new JniArgumentValue(screenHeight);
            // Passing `GetType()` lets a managed subclass get a Java peer of its own type rather
            // than of this class.
            var __r = _members.InstanceMethods.StartCreateInstance("(II)V", GetType(), __args);
            // The wrapper takes over the local reference returned by the start step, so it must be
            // bound before the finish step runs.
            SetHandle(__r.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("(II)V", this, __args);
        }

        // Cached on first request and reused for every later registration of the Java-to-managed
        // callback.
        static Delegate? cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_;
#pragma warning disable 0169
        static Delegate GetOnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_Handler()
        {
            if (cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_ is null)
                cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_V(n_OnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_));
            return cb_onCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_;
        }

        // Java-side entry point: it looks up the managed wrappers for the target and the argument
        // without taking ownership. It then makes a virtual call, so a managed override of
        // `OnCameraChange` runs.
        static void n_OnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_(IntPtr jnienv, IntPtr native__this, IntPtr native_cameraPosition)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Maps.Android.Clustering.Algo.NonHierarchicalViewBasedAlgorithm>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var cameraPosition = global::Java.Lang.Object.GetObject<global::Android.Gms.Maps.Model.CameraPosition>(native_cameraPosition, JniHandleOwnership.DoNotTransfer)!;
            __this.OnCameraChange(cameraPosition);
        }
#pragma warning restore 0169

        [Register("onCameraChange", "(Lcom/google/android/gms/maps/model/CameraPosition;)V", "GetOnCameraChange_Lcom_google_android_gms_maps_model_CameraPosition_Handler")]
        public virtual unsafe void OnCameraChange(global::Android.Gms.Maps.Model.CameraPosition? cameraPosition)
        {
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue[1];
                // A null camera position is sent to Java as a null reference (`IntPtr.Zero`).
                __args[0] = new JniArgumentValue(cameraPosition == null ? IntPtr.Zero : ((global::Java.Lang.Object) cameraPosition).Handle);
                // The virtual invocation reaches the Java implementation, including any Java-side
                // override.
                _members.InstanceMethods.InvokeVirtualVoidMethod("onCameraChange.(Lcom/google/android/gms/maps/model/CameraPosition;)V", this, __args);
            } finally {
                // Keeps the camera position wrapper alive until the JNI call returns, so its
                // handle stays valid during the call.
                GC.KeepAlive(cameraPosition);
            }
        }

        static Delegate? cb_shouldReclusterOnMapMovement;
#pragma warning disable 0169
        static Delegate GetShouldReclusterOnMapMovementHandler()
        {
            if (cb_shouldReclusterOnMapMovement is null)
                cb_shouldReclusterOnMapMovement = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_Z(n_ShouldReclusterOnMapMovement));
            return cb_shouldReclusterOnMapMovement;
        }

        // Uses the same routing as the camera callback: it finds the managed wrapper for the Java
        // object and returns the result of its virtual method to Java.
        static bool n_ShouldReclusterOnMapMovement(IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Maps.Android.Clustering.Algo.NonHierarchicalViewBasedAlgorithm>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.ShouldReclusterOnMapMovement();
        }
#pragma warning restore 0169

        [Register("shouldReclusterOnMapMovement", "()Z", "GetShouldReclusterOnMapMovementHandler")]
        public virtual unsafe bool ShouldReclusterOnMapMovement()
        {
            // The method takes no arguments, so it passes a null argument pointer.
            return _members.InstanceMethods.InvokeVirtualBooleanMethod("shouldReclusterOnMapMovement.()Z", this, null);
        }

        static Delegate? cb_updateViewSize_II;
#pragma warning disable 0169
        static Delegate GetUpdateViewSize_IIHandler()
        {
            if (cb_updateViewSize_II is null)
                cb_updateViewSize_II = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPII_V(n_UpdateViewSize_II));
            return cb_updateViewSize_II;
        }

        // The integer width and height need no conversion and are handed straight to the managed
        // method.
        static void n_UpdateViewSize_II(IntPtr jnienv, IntPtr native__this, int width, int height)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Google.Maps.Android.Clustering.Algo.NonHierarchicalViewBasedAlgorithm>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.UpdateViewSize(width, height);
        }
#pragma warning restore 0169

        [Register("updateViewSize", "(II)V", "GetUpdateViewSize_IIHandler")]
        public virtual unsafe void UpdateViewSize(int width, int height)
        {
            // The width-then-height order must match the "(II)V" signature, or Java receives the
            // dimensions swapped.
            JniArgumentValue* __args = stackalloc JniArgumentValue[2];
            __args[0] = new JniArgumentValue(width);
            __args[1] = new JniArgumentValue(height);
            _members.InstanceMethods.InvokeVirtualVoidMethod("updateViewSize.(II)V", this, __args);
        }

    }
}
