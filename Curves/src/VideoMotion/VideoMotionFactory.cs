/*
 * Creates and persists video motion objects. GetMotion wires a frame provider to a
 * SIFTFlowExtractor using the Dorbevik detector and matcher. Each serialization method registers
 * the compact types on first use, guarded by a static flag, before calling CompactBinaryFormatter,
 * and LoadMotion and SaveMotion move that byte form to and from a file.
 */
using System;
using VideoMotion.SIFTFlow;
using CompactSerialization.Formatters;
using System.Windows.Forms;
using System.IO;
using CompactSerialization;

namespace VideoMotion {
	public class VideoMotionFactory {
		/// <summary>
		/// Set after the first registration so later calls skip it.
		/// </summary>
		static bool typesRegistered = false;

		#region Creating new motion
		public static IVideoMotion GetMotion(IVideoFrameProvider frames) {
			ISIFTDetector detector = new DorbevikSIFTDetector();
			ISIFTMatcher matcher = new DorbevikSIFTMatcher();
			return new SIFTFlowExtractor(frames, detector, matcher);
		}
		#endregion

		#region Deserialization from/to memory
		/// <summary>
		/// Registers the keypoint and match types, their array forms, and the extractor, renderer,
		/// detector and matcher classes with the compact formatter.
		/// </summary>
		private static void registerTypes() {
			CompactFormatterServices.RegisterCompactType(typeof(KPointList));
			CompactFormatterServices.RegisterCompactType(typeof(KPointMatches));
			CompactFormatterServices.RegisterCompactType(typeof(KPointList[]));
			CompactFormatterServices.RegisterCompactType(typeof(KPointMatches[]));
			CompactFormatterServices.RegisterCompactType(typeof(SIFTFlowExtractor));
			CompactFormatterServices.RegisterCompactType(typeof(SIFTFlowRenderer));
			CompactFormatterServices.RegisterCompactType(typeof(DorbevikSIFTDetector));
			CompactFormatterServices.RegisterCompactType(typeof(DorbevikSIFTMatcher));
		}

		public static IVideoMotion DeserializeMotion(byte[] bytes) {
			IVideoMotion motion;
			if (!typesRegistered) {
				registerTypes();
				typesRegistered = true;
			}
			motion = (IVideoMotion)CompactBinaryFormatter.FromByteArray(bytes);
			return motion;
		}

		public static byte[] SerializeMotion(IVideoMotion motion) {
			if (!typesRegistered) {
				registerTypes();
				typesRegistered = true;
			}
			try {
				return CompactBinaryFormatter.ToByteArray(motion);
			} catch (OutOfMemoryException) {
				MessageBox.Show("DimP ran out of memory while saving the motion information.\n\nPlease try to shorten the video file.");
				return null;
			}
		}
		#endregion

		#region Deserialization from/to files
		public static IVideoMotion LoadMotion(String filename) {
			if (!typesRegistered) {
				registerTypes();
				typesRegistered = true;
			} 
			FileInfo info = new FileInfo(filename);
			long size = info.Length;
			FileStream inputStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
			BinaryReader reader = new BinaryReader(inputStream);
			// Reads the whole file in one call, sized by the FileInfo length.
			byte[] bytes = reader.ReadBytes((int) size);
			reader.Close(); inputStream.Close();
			// The result is cast to IVideoMotionExtractor, so data holding any other IVideoMotion
			// throws InvalidCastException here, unlike DeserializeMotion. The buffer is then
			// dropped and a collection forced so the large array can be reclaimed.
			IVideoMotion result = (IVideoMotionExtractor) CompactBinaryFormatter.FromByteArray(bytes);
			bytes = null;
			System.GC.Collect();
			return result;
		}

		public static void SaveMotion(IVideoMotion motion, String filename) {
			if (!typesRegistered) {
				registerTypes();
				typesRegistered = true;
			}
			byte[] bytes = SerializeMotion(motion);
			// A null result means the message was already shown, and no file is created or
			// truncated.
			if (bytes != null) {
				FileStream outputStream = new FileStream(filename, FileMode.Create, FileAccess.Write);
				BinaryWriter writer = new BinaryWriter(outputStream);
				// The finally closes the writer and stream even if Write throws.
				try { writer.Write(bytes); }
				finally { writer.Close(); outputStream.Close(); }
				bytes = null;
				System.GC.Collect();
			}
		}
		#endregion
	}
}
