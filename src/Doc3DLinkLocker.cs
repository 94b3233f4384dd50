/*
 * Turns one row of the locker query into a document object (JobjA), a person object (JobjB) and
 * the locker link (Jlink), and answers checks about that checkout. The constructor fills these
 * from the row's a_, b_ and l_ columns. It sets IsUsable true only when all required values are
 * present, and stops at the first missing group, so on an unusable instance JobjB or Jlink may
 * still be null. The other members compare this data with a file name, the logged-in user, a life
 * state or a given document, and GetParent looks up the folder that holds the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.Global;
using Briteza.Base.DataHandler;
using Briteza.Base.FormsEx;
using Briteza.Pdm.Configuration;
using Briteza.Pdm.WebServiceMgr;
using Briteza.Pdm.ObjectRef;
using Briteza.Base.FunctionAssistant;
using Briteza.Pdm.CommonUI;
using Briteza.Integration.Assistant;

namespace Briteza.Pdm.Addin.Creo
{
    class Doc3DLinkLocker
    {
        /// <summary>
        /// Raw query row that every property is read from.
        /// </summary>
        private BritezaObject m_jobj = null;
        public BritezaObject JobjA { get; private set; }
        public BritezaObject JobjB { get; private set; }
        public BritezaLink Jlink { get; private set; }
        public bool IsUsable { get; private set; }
        public Doc3DLinkLocker(BritezaObject _jobj)
        {
            this.m_jobj = _jobj;
            this.JobjA = new BritezaObject();
            this.JobjA.type = "Pdm3DDocumentRev";
            // The document needs a positive id, a name and a life state; if any is missing the
            // instance stays unusable and JobjB and Jlink are left null.
            if (this.m_jobj.GetLongPropVal("a_id") <= 0
                || string.IsNullOrEmpty(this.m_jobj.GetPropVal("a_name"))
                || string.IsNullOrEmpty(this.m_jobj.GetPropVal("a_lifestate")))
            {
                this.IsUsable = false;
                return;
            }
            this.JobjA.id = this.m_jobj.GetLongPropVal("a_id");
            this.JobjA.SetPropVal("name", this.m_jobj.GetPropVal("a_name"));
            this.JobjA.SetPropVal("LifeState", this.m_jobj.GetPropVal("a_lifestate"));

            this.JobjB = new BritezaObject();
            this.JobjB.type = "SysPerson";
            // The person must have both a name and a staff number, because IsRelatedPerson
            // compares both.
            if (string.IsNullOrEmpty(this.m_jobj.GetPropVal("b_name")) || string.IsNullOrEmpty(this.m_jobj.GetPropVal("b_staffno")))
            {
                this.IsUsable = false;
                return;
            }
            this.JobjB.SetPropVal("name", this.m_jobj.GetPropVal("b_name"));
            this.JobjB.SetPropVal("STAFFNO", this.m_jobj.GetPropVal("b_staffno"));

            this.Jlink = new BritezaLink();
            this.Jlink.lType = "Pdm3DDocumentRevLocker";
            // The checkout path is required, but checkoutType is copied even when empty.
            if (string.IsNullOrEmpty(this.m_jobj.GetPropVal("l_path")))
            {
                this.IsUsable = false;
                return;
            }
            this.Jlink.SetPropVal("path", this.m_jobj.GetPropVal("l_path"));
            this.Jlink.SetPropVal("checkoutType", this.m_jobj.GetPropVal("l_checkoutType"));

            this.IsUsable = true;
        }

        public bool IsRelatedDoc(string _strFileName)
        {
            // Compares the stored document name with the real file name derived from the given
            // path; this comparison is case-sensitive, unlike the person check.
            return this.IsUsable && this.JobjA.GetPropVal("name").Equals(FileHelper.GetFileRealName(_strFileName));
        }

        public bool IsRelatedPerson()
        {
            // The holder counts as the current user only when both the name and the staff number
            // match the logged-in user, ignoring case.
            return this.IsUsable &&
                this.JobjB.GetPropVal("name").Equals(BritezaBaseLoginInfo.m_objLoginUser.GetPropVal("name"), StringComparison.CurrentCultureIgnoreCase) &&
                this.JobjB.GetPropVal("STAFFNO").Equals(BritezaBaseLoginInfo.m_objLoginUser.GetPropVal("STAFFNO"), StringComparison.CurrentCultureIgnoreCase);
        }

        public bool IsCurrentState()
        {
            // Only numeric codes 1 and 3, the two checked-out states, count as current.
            int nLifeState = this.JobjA.GetIntPropVal("LifeState");
            return this.IsUsable && (nLifeState == 1 || nLifeState == 3);
        }

        public BritezaObject GetParent()
        {
            if (!this.IsUsable)
            {
                return null;
            }

            WebQueryMgr queryMgr = new WebQueryMgr();
            IList<BritezaGraphNode> lstParentNode = queryMgr.QueryRelatedGraphNode(null, this.JobjA, "Pdm3DDocumentInFolder");
            if (lstParentNode == null || lstParentNode.Count == 0)
            {
                return null;
            }

            // Of the related folder nodes, the first whose entity type is PdmFolder and whose link
            // Reference value is 0 is returned; otherwise the result is null.
            BritezaGraphNode jnode = lstParentNode.FirstOrDefault(o => o.entity.type.Equals("PdmFolder", StringComparison.CurrentCultureIgnoreCase) && o.relation.GetIntPropVal("Reference") == 0);
            if (jnode != null)
            {
                return jnode.entity;
            }

            return null;
        }

        public bool CanCancelCheckout(BritezaObject _jobjDoc)
        {
            // The locker must belong to the same document id as the one passed in.
            if (_jobjDoc.id != this.JobjA.id)
            {
                return false;
            }

            // Both the passed document and the locker's copy must be in state 1 (as code or label)
            // before the current holder may cancel the checkout.
            if (!(_jobjDoc.GetPropVal("lifestate") == "1" || _jobjDoc.GetPropVal("lifestate").Equals("出库")) ||
                !(JobjA.GetPropVal("lifestate") == "1" || JobjA.GetPropVal("lifestate").Equals("出库")))
            {
                return false;
            }

            return this.IsRelatedPerson();
        }

        /// <summary>
        /// 放弃出库-升版
        /// </summary>
        /// <param name="_jobjDoc"></param>
        /// <returns></returns>
        public bool CanCancelCheckoutRev(BritezaObject _jobjDoc)
        {
            if (_jobjDoc.id != this.JobjA.id)
            {
                return false;
            }

            // Same rule as CanCancelCheckout but for state 3, the revision checkout.
            if (!(_jobjDoc.GetPropVal("lifestate") == "3" || _jobjDoc.GetPropVal("lifestate").Equals("升版出库")) ||
                !(JobjA.GetPropVal("lifestate") == "3" || JobjA.GetPropVal("lifestate").Equals("升版出库")))
            {
                return false;
            }

            return this.IsRelatedPerson();
        }
    }
}
