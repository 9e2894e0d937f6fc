/*
 * View model base with a Guid identity: equality and hash codes follow ID, and ToString prefers
 * Title.
 */
using System;
using DataModel.Model;
using GalaSoft.MvvmLight;

namespace DataModel.ViewModel
{
    public class BaseViewModel : ViewModelBase, IBase
    {
        /// <summary>
        /// Counts constructions across all subclasses; nothing here decreases it.
        /// </summary>
        public static int count = 0;

        public BaseViewModel()
        {
            count++;
        }

        protected Guid _ID = Guid.NewGuid();
        public virtual Guid ID { get { return _ID; } set { _ID = value; } }     
        public virtual string Title { get; set; }
        /// <summary>
        /// Always reads false and ignores assignments.
        /// </summary>
        public virtual bool Hidden { get { return false; } set { ;} }

        public override string ToString()
        {
            if (Title != null) return Title;
            return base.ToString();
        }

        private bool _AppBarVisible = true;
        /// <summary>
        /// Raises a change notification for AppBarVisible on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool AppBarVisible { get { return _AppBarVisible; } set { _AppBarVisible = value; RaisePropertyChanged("AppBarVisible"); } }


        public override bool Equals(object obj)
        {
            if (obj is BaseViewModel) return ID.Equals((obj as BaseViewModel).ID);
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }


    }
}
