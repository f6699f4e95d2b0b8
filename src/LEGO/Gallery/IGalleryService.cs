/*
 * Uploads image bytes to a named album and reports success through a callback.
 */
using System;

namespace LEGO.Gallery
{
	public interface IGalleryService
	{
		void UploadPicture( string albumName, string albumTag, string albumDescription, byte[] imageBytes, Action<bool> onCompleteCallback );
	}
}
