/*
 * Provides the Android side of the shared image service and registers it with Xamarin.Forms
 * DependencyService so shared code can resolve it. Most methods decode an image into an Android
 * Bitmap, scale it where limits call for it, and encode it again. File paths and byte arrays
 * become ImageMobileModel results that carry JPEG bytes, their length and the final dimensions. A
 * file-to-file resize writes a PNG instead, and a video yields a thumbnail that is also saved
 * through PathService. The class holds no fields, so calls do not depend on one another or on
 * their order.
 */
using System.IO;
using System.Threading.Tasks;
using Weldelia.Mobile.DependencyServices;
using Android.Graphics;
using Android.Media;
using Android.Provider;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Environment = Android.OS.Environment;

[assembly: Xamarin.Forms.Dependency(typeof(ImageServiceDroid))]
namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// Holds no state, so one instance can serve any number of callers.
    /// </summary>
    public class ImageServiceDroid : IImageService
    {
        /// <summary>
        /// Returns null when the file is missing or cannot be decoded. A zero limit means no bound
        /// on that side.
        /// </summary>
        public ImageMobileModel OpenImage(string path, int maxHeight = 0, int maxWidth = 0)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            var response = new ImageMobileModel();
            
            Bitmap tempBmp = null;

            // Scaling is considered only when at least one limit is set; with both at zero the
            // file is decoded as it is in the else branch.
            if(maxHeight > 0 || maxWidth>0)
            {
                Bitmap temp = BitmapFactory.DecodeFile(path);
                if (temp == null)
                {
                    return null;
                }
                // An image keeps its size only when it is below both limits. With one limit at
                // zero this test is false, so the image is scaled to the other limit even when it
                // is smaller.
                if(temp.Height < maxHeight && temp.Width < maxWidth)
                {
                    // A second decode is made because temp is disposed once this block ends.
                    tempBmp = BitmapFactory.DecodeFile(path);
                }
                else
                {
                    float newHeight = (float)maxHeight;
                    float newWidth = (float)maxWidth;
                    float newImgHeight = 0;
                    float newImgWidth = 0;
                    float imgHeight = temp.Height;
                    float imgWidth = temp.Width;

                    //Verify image larger side; with one limit 0, the side that has a limit is used
                    if(maxWidth <= 0 || (maxHeight > 0 && imgHeight > imgWidth))
                    {
                        newImgHeight = newHeight;
                        //if height larger than width, retrieve factor
                        float factor = (imgHeight / newHeight);
                        // Keeps the aspect ratio. A 3000x4000 image with maxHeight 800 gives
                        // factor 5 and a width of 600.
                        newImgWidth = imgWidth / factor;
                    }
                    else
                    {
                        // A 4000x3000 image with maxWidth 800 gives factor 5 and a height of 600.
                        newImgWidth = newWidth;
                        //if width is larger than height, retrieve factor
                        float factor = (imgWidth / newWidth);
                        newImgHeight = imgHeight / factor;
                    }
                    // The int casts truncate, so 599.9 becomes 599, and passing false turns bitmap
                    // filtering off while scaling.
                    tempBmp = Bitmap.CreateScaledBitmap(temp, (int)newImgWidth, (int)newImgHeight, false);
                }

                //Disposes temp image
                temp.Dispose();
            }
            else
            {
                tempBmp = BitmapFactory.DecodeFile(path);
            }


            // Reached when decoding in the unbounded branch failed, since BitmapFactory returns
            // null for files it cannot decode.
            if (tempBmp == null)
            {
                return null;
            }

            response.Path = path;
            response.Height = tempBmp.Height;
            response.Width = tempBmp.Width;

            using (MemoryStream mScream = new MemoryStream())
            {
                // The image is encoded as JPEG at quality 100 whatever the source format was, so
                // Bytes and Size describe this encoding rather than the file on disk.
                tempBmp.Compress(Bitmap.CompressFormat.Jpeg, 100, mScream);
                var bytes = mScream.ToArray();
                response.Bytes = bytes;
                response.Size = bytes.LongLength;
            }

            //Disposes image
            tempBmp.Dispose();


            return response;
        }

        /// <summary>
        /// Writes a PNG of exactly maxWidth by maxHeight, so the aspect ratio is not kept. Nothing
        /// happens when the source is missing or the target already exists.
        /// </summary>
        public void ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight)
        {
            if (File.Exists(sourceFile) && !File.Exists(targetFile))
            {

                BitmapFactory.Options options = new BitmapFactory.Options();
                // A bounds-only decode fills OutHeight and OutWidth from the header without
                // allocating pixels.
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeFile(sourceFile, options);

                int imageHeight = options.OutHeight;
                int imageWidth = options.OutWidth;

                int scale = 1;

                if (imageHeight > maxHeight || imageWidth > maxWidth)
                {
                    if(imageWidth > imageHeight)
                    {
                        scale = (int)imageHeight / (int)maxHeight;
                    }
                    else
                    {
                        scale = (int)imageWidth / (int)maxWidth;
                    }
                }

                options.InSampleSize = scale;
                options.InJustDecodeBounds = false;

                Bitmap imgBitmap = BitmapFactory.DecodeFile(sourceFile);

                Bitmap resizedBitmap = Bitmap.CreateScaledBitmap(imgBitmap, (int)maxWidth, (int)maxHeight, false);

                // FileMode.Create would overwrite an existing file, but the check above stops this
                // code from running when the target already exists.
                FileStream outputStream = new FileStream(new Java.IO.File(targetFile).AbsolutePath, FileMode.Create);
                resizedBitmap.Compress(Bitmap.CompressFormat.Png, 100, outputStream);
                outputStream.Flush();
                outputStream.Close();
            }


        }

        

        /// <summary>
        /// Scales the longer side to its limit: height for portrait images, width otherwise, so
        /// each call uses only one of the two arguments. A 1000x500 image with width 200 gives
        /// factor 5 and height 100. Returns JPEG bytes at quality 100.
        /// </summary>
        public static byte[] ResizeImageAndroid(byte[] imageData, float width, float height)
        {


            // Load the bitmap
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            float newHeight = 0;
            float newWidth = 0;
            int imageHeight = originalImage.Height;
            int imageWidth = originalImage.Width;

            if (imageHeight > imageWidth)
            {
                newHeight = height;
                float factor = (imageHeight / height);
                newWidth = imageWidth / factor;
            }
            else
            {
                newWidth = width;
                float factor = (imageWidth / width);
                newHeight = imageHeight / factor;
            }

            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, false);
            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }

        }

        /// <summary>
        /// Applies the same scaling as OpenImage with both limits set, but to encoded bytes. Any
        /// exception, including one caused by data that does not decode, yields null.
        /// </summary>
        public ImageMobileModel ResizeImage(byte[] sourceFile, float maxWidth, float maxHeight)
        {
            try
            {
                var response = new ImageMobileModel();
                Bitmap tempBmp = null;

                // DecodeStream returns null for data it cannot decode, so the property access
                // below then throws and the catch returns null.
                Bitmap temp = BitmapFactory.DecodeStream(new MemoryStream(sourceFile));
                if (temp.Height < maxHeight && temp.Width < maxWidth)
                {
                    tempBmp = BitmapFactory.DecodeStream(new MemoryStream(sourceFile));
                }
                else
                {
                    float newHeight = (float)maxHeight;
                    float newWidth = (float)maxWidth;
                    float newImgHeight = 0;
                    float newImgWidth = 0;
                    float imgHeight = temp.Height;
                    float imgWidth = temp.Width;

                    //Verify image larger side
                    if (imgHeight > imgWidth)
                    {
                        newImgHeight = newHeight;
                        //if height larger than width, retrieve factor
                        float factor = (imgHeight / newHeight);
                        newImgWidth = imgWidth / factor;
                    }
                    else
                    {
                        newImgWidth = newWidth;
                        //if width is larger than height, retrieve factor
                        float factor = (imgWidth / newWidth);
                        newImgHeight = imgHeight / factor;
                    }
                    tempBmp = Bitmap.CreateScaledBitmap(temp, (int)newImgWidth, (int)newImgHeight, false);
                }

                //Disposes temp image
                temp.Dispose();

                if (tempBmp == null)
                {
                    return null;
                }
                // No file backs these bytes, so Path is empty rather than null.
                response.Path = string.Empty;
                response.Height = tempBmp.Height;
                response.Width = tempBmp.Width;
                using (MemoryStream mScream = new MemoryStream())
                {
                    tempBmp.Compress(Bitmap.CompressFormat.Jpeg, 100, mScream);
                    var bytes = mScream.ToArray();
                    response.Bytes = bytes;
                    response.Size = bytes.LongLength;
                }

                //Disposes image
                tempBmp.Dispose();

                return response;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public async Task<ImageMobileModel> GetImageFromVideo(string path)
        {
            try
            { 
                // MiniKind asks Android for a small thumbnail of the video, and all data returned
                // comes from this bitmap.
                var thumb = ThumbnailUtils.CreateVideoThumbnail(path, ThumbnailKind.MiniKind);
                MemoryStream ms = new MemoryStream();
                thumb.Compress(Bitmap.CompressFormat.Png, 100, ms);


                var img = new ImageMobileModel();
                img.Height = thumb.Height;
                img.Width = thumb.Width;

                using (MemoryStream mScream = new MemoryStream())
                {
                    // Bytes and Size reflect this JPEG encoding, and these same bytes are what
                    // gets saved.
                    thumb.Compress(Bitmap.CompressFormat.Jpeg, 100, mScream);
                    var bytes = mScream.ToArray();
                    img.Bytes = bytes;
                    img.Size = bytes.LongLength;

                    // The thumbnail is stored through PathService as an image file, and the path
                    // it returns lets callers reopen the file later, for example with OpenImage.
                    var response = await new PathService().SaveFile(bytes, TipoArquivo.Image, null);
                    img.Path = response.Path;
                }

                //Disposes image
                thumb.Dispose();

                return img;
            }
            
            catch (System.Exception ex)
            {
                // Failures from thumbnail creation, encoding or saving are passed to the shared
                // error helper and reach the caller as null.
                ErrorHelper.TratarErro(this, "GetImageFromVideo", ex, false);
                return null;
            }
        }

    }
}
