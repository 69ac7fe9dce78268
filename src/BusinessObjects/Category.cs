/*
 * Holds a theme category for display: an ID, a name and a picture fixed at construction, plus a
 * replaceable collection of themes. The constructor loads the picture through
 * Common.Instance.GetImageFromMemory. Themes is not set here and stays null until a caller assigns
 * it.
 */
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace Core.BusinessObjects
{
    public sealed class Category
    {
        #region Private fields

        /// <summary>
        /// ID категории
        /// </summary>
        private int _id;
        /// <summary>
        /// Имя категории
        /// </summary>
        private string _name;
        /// <summary>
        /// Картинка, символизирующая/отражающая категорию
        /// </summary>
        private ImageSource _image;

        private ObservableCollection<Theme> _themes;
        #endregion

        #region Properties

        public int ID
        {
            get { return _id; }
            private set { this._id = value; }
        }
        
        public string Name
        {
            get { return _name; }
            private set { this._name = value; }
        }
        
        public ImageSource Image
        {
            get { return _image; }
            private set { this._image = value; }
        }
        
        public ObservableCollection<Theme> Themes 
        {
            get { return _themes; }
            set { this._themes = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// An empty or missing imagePath throws from GetImageFromMemory. An existing file that
        /// cannot be read or decoded leaves Image null instead of throwing.
        /// </summary>
        public Category(int id, string name, string imagePath)
        {
            this.ID = id;
            this.Name = name;
            this.Image = Common.Instance.GetImageFromMemory(imagePath);
        }
        #endregion
    }
}
