/*
 * Asks for one or more screens to be opened on behalf of a caller. The params array is copied into
 * a new list, so later changes to the array don't reach Screens. Append is kept as given.
 */
using DataModel.ViewModel;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;

namespace App.Messages {
    public class RequestToOpenMessage {
        public ViewModelBase Caller { get; set; }
        public List<BaseViewModel> Screens { get; set; }
        public Boolean Append { get; set; }
        public RequestToOpenMessage(bool append, BaseViewModel caller, params BaseViewModel[] screens) {
            Append = append;
            Screens = new List<BaseViewModel>();
            Caller = caller;
            foreach (var screen in screens)
                Screens.Add(screen);
        }
    }
}
