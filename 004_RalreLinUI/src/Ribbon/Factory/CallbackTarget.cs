    /*
     * Parses a ribbon callback name into an optional view-model part and a method part, splitting
     * at dots and dropping empty pieces.
     */
    using NetOffice.OfficeApi;
    using System;

    namespace RalreLin.UI.Ribbon.Factory
    {
      public class CallbackTarget
      {
            private readonly string method;
            private readonly string viewModel;

            public CallbackTarget(string method)
            {
                  // "Doc.Save" gives ViewModel "Doc" and Method "Save", and "A.B.C" drops "C". A
                  // single token, as in "Save" or ".Save", keeps the whole input as Method and
                  // leaves ViewModel null.
                  var tokens = method.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                  if(tokens.Length > 1)
                  {
                        viewModel = tokens[0];
                        this.method = tokens[1];
                  }
                  else
                  {
                        this.method = method;
                  }
            }

            public string ViewModel
            {
                  get
                  {
                        return viewModel;
                  }
            }

            public string Method
            {
                  get
                  {
                        return method;
                  }
            }
      }
}
