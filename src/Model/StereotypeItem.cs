/*
 * Pairs an element type with a bitmap loaded from the Resources folder of the executing assembly.
 */
using System;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace GSCAMToolbox.Model
{
    public class StereotypeItem
    {
        public StereotypeItem()
        {
        }

        public StereotypeItem(ElementTypes elementType, string imageSource)
        {
            ElementType = elementType;

            var uriImage = new Uri($@"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/{imageSource}", UriKind.Absolute);
            Image = new BitmapImage(uriImage);
        }

        public ElementTypes ElementType { get; set; }

        public BitmapImage Image { get; set; }
    }
}
