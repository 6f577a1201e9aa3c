/*
 * Loads the category tree from the web service. One call returns category records, each with a
 * name and comma-separated tags. ParseData turns each record into a ChildCategory whose children
 * are its tags. The same list is also wrapped in a single ChildCategory named after the root,
 * which ToChildCategory returns. Items and ToChildCategory sync on demand, and Sync retries Get
 * once after a WebException.
 */
using System;
using System.Collections.Generic;

using Dallevia.IO;
using Dallevia.Communication.Data;

namespace Dallevia.Communication
{
    public class RootCategory : RemoteObject
    {

        #region Consts

        /// <summary>
        /// Used as the name of every root and of the wrapper category built in ParseData.
        /// </summary>
        public static string NAME = "Categories";

        #endregion

        #region Private stuff

        private string _Name;
        private ChildCategory[] _Items = new ChildCategory[0];
        private ChildCategory _AsChildCategory;

        #endregion

        #region Properties

        public string Name { get { return _Name; } }

        public ChildCategory[] Items
        {
            get
            {
                if(!InSync)
                {
                    this.Sync();
                }

                return _Items;
            }
        }

        #endregion

        #region Constructor

        public RootCategory()
        {
            _Name = NAME;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// An auth token is required. A reply that is not a CategoryInfoData array parses as an
        /// empty list.
        /// </summary>
        public void Get()
        {
            if(string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new System.ArgumentNullException("auth-token");
            }
            
            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken); 
            WebService.Request.Send(Constants.RequestURLs.Categories);
            
            ParseData(WebService.Request.Result as CategoryInfoData[]);
        }

        public override void Sync()
        {
            try
            {
                this.Get();
            }
            catch(System.Net.WebException)
            {
                // A second WebException propagates, and base.Sync is not reached.
                this.Get();
            }
            base.Sync();
        }

        public override void Desync()
        {
            foreach(ChildCategory item in _Items)
            {
                item.Clear();
            }
            base.Desync();
        }

        /// <summary>
        /// Always reports consistent, even when the list is empty.
        /// </summary>
        public override bool IsConsistent
        {
            get { return true; }
        }

        public ChildCategory ToChildCategory()
        {
            if(!InSync)
            {
                this.Sync();
            }

            return _AsChildCategory;
        }

        #endregion

        #region Internal methods

        internal virtual void ParseData(CategoryInfoData[] Data)
        {
            System.Collections.Generic.List<ChildCategory> items = new System.Collections.Generic.List<ChildCategory>();

            if(Data != null && Data.Length > 0)
            {
                foreach(CategoryInfoData data in Data)
                {
                    items.Add(new ChildCategory(data.Name, data.Tags));
                }
            }

            // The wrapper is rebuilt after each parse and shares the same array as Items.
            _Items = items.ToArray();

            _AsChildCategory = new ChildCategory(this.Name, _Items);
        }

        #endregion

    }

    public class ChildCategory
    {

        #region Private stuff

        private string _Name;
        private ChildCategory[] _Items = new ChildCategory[0];

        #endregion

        #region Properties

        public string Name
        {
            get { return _Name; }
        }

        public ChildCategory[] Items
        {
            get { return _Items; }
        }

        #endregion

        #region Constructors

        public ChildCategory(string Name, ChildCategory[] Items)
        {
            _Name = Name;
            _Items = Items;
        }

        /// <summary>
        /// Tags split on commas give one leaf child per tag; e.g. "Games,Tools" gives the children
        /// "Games" and "Tools". Empty entries, as in "a,,b", are kept. Null or empty tags leave no
        /// children.
        /// </summary>
        public ChildCategory(string Name, string Tags)
        {
            _Name = Name;
            if(!string.IsNullOrEmpty(Tags))
            {
                List<ChildCategory> items = new List<ChildCategory>();
                // ","[0] is the comma character that Split takes.
                foreach(string tag in Tags.Split(","[0]))
                {
                    items.Add(new ChildCategory(tag, string.Empty));
                }
                
                _Items = items.ToArray();
            }
        }

        #endregion

        public void Clear()
        {
            foreach(ChildCategory item in _Items)
            {
                item.Clear();
            }
        }

    }

}
