/*
 * Converts a parsed CAD file structure into a tree of 3D document revision nodes ready for upload.
 * The constructor loads the extraction configurations for .asm, .prt and .drw files once and keeps
 * them together. DoConvert applies them to the node tree, names and types the root, and then walks
 * all descendants through _RecursionSetDocBomInfoAndStrategy. That walk drops children without a
 * usable file path, marks the others for merge, and sets their relation to either hierarchy or
 * model-drawing. _ReplacePath supplies an alternative file path when the recorded one does not
 * exist.
 */
using System.Collections.Generic;
using Briteza.Pdm.Configuration;
using Briteza.Base.Object;
using Briteza.Base.DataHandler;
using Briteza.Base.Global;

namespace Briteza.Pdm.Addin.Creo
{
    class PropConverter
    {
        /// <summary>
        /// One combined list covering assembly, part and drawing files, so DoConvert can handle a
        /// mixed structure with a single configuration list.
        /// </summary>
        private IList<BritezaObject> m_lstExtractCfg;

        public PropConverter()
        {
            List<BritezaObject> lstExtractCfg = SingleFileExtractCfg.GetInstance().GetExtractCfg(".asm", "PdmDocumentRev");
            lstExtractCfg.AddRange(SingleFileExtractCfg.GetInstance().GetExtractCfg(".prt", "PdmDocumentRev"));
            lstExtractCfg.AddRange(SingleFileExtractCfg.GetInstance().GetExtractCfg(".drw", "PdmDocumentRev"));

            this.m_lstExtractCfg = lstExtractCfg;
        }

        public BritezaGraphNode DoConvert(BritezaGraphNode _jnode)
        {
            Briteza.Integration.Assistant.ExtractInfoHelper extractHelper = new Briteza.Integration.Assistant.ExtractInfoHelper();
            BritezaGraphNode jnodeExtractInfo = extractHelper.ConvertFileInfo2ExtractInfo(_jnode, this.m_lstExtractCfg);
            // Parent links are set across the converted tree before the recursion starts removing
            // children.
            jnodeExtractInfo.RecurseSetParent();

            // The root's name comes from the real file name of its *fullpath* value, and its type
            // is forced to Pdm3DDocumentRev.
            string strName = FileHelper.GetFileRealName(jnodeExtractInfo.entity.GetPropVal("*fullpath*"));
            jnodeExtractInfo.entity.SetPropVal("name", strName);
            jnodeExtractInfo.entity.type = "Pdm3DDocumentRev";
            // 根据提取信息设置文件的关系和父子关系
            this._RecursionSetDocBomInfoAndStrategy(jnodeExtractInfo);

            return jnodeExtractInfo;
        }

        /// <summary>
        /// 根据提取信息设置文件的关系和父子关系
        /// </summary>
        /// <param name="_jnode"></param>
        private void _RecursionSetDocBomInfoAndStrategy(BritezaGraphNode _jnode)
        {
            // Iterates backwards so that RemoveAt(i) does not shift children not yet visited; with
            // children [a, b, c], removing c at index 2 leaves a and b where they were.
            for (int i = _jnode.children.Count - 1; i >= 0; i--)
            {
                BritezaGraphNode curChildNode = _jnode.children[i];
                if (curChildNode.entity.IsPropDefine("*fullpath*"))
                {
                    string strPath = curChildNode.entity.GetPropVal("*fullpath*");
                    // When the recorded file is missing, the replaced path is tried; if that is
                    // also missing, the child and its whole subtree are dropped, otherwise both
                    // path properties are updated to the replacement.
                    if (!System.IO.File.Exists(curChildNode.entity.GetPropVal("*fullpath*")))
                    {
                        strPath = this._ReplacePath(strPath);
                        if (!System.IO.File.Exists(strPath))
                        {
                            _jnode.children.RemoveAt(i);
                            continue;
                        }
                        else
                        {
                            curChildNode.entity.SetPropVal("*fullpath*", strPath);
                            curChildNode.entity.SetPropVal("fullpath", strPath);
                        }
                    }

                    // Kept children are marked for merging rather than as new objects.
                    curChildNode.strategy = (int)emDo_MegerStrategy.Merge;
                    string strName = FileHelper.GetFileRealName(curChildNode.entity.GetPropVal("*fullpath*"));
                    curChildNode.entity.type = "Pdm3DDocumentRev";
                    curChildNode.entity.SetPropVal("name", strName);

                    // Drawings are linked by the model-drawing relation; every other file type is
                    // linked by the hierarchy relation.
                    if (FileHelper.GetFileType(curChildNode.entity.GetPropVal("*fullpath*")) != emBritezaFileType.CreoNX图纸)
                    {
                        curChildNode.relation.lType = "Pdm3DDocumentRevHierarchy";
                    }
                    else
                    {
                        curChildNode.relation.lType = "Pdm3DDocumentRevModelDrawing";
                    }
                }
                else
                {
                    // Children without a *fullpath* property are removed.
                    _jnode.children.RemoveAt(i);
                    continue;
                }

                // The recursion only reaches children that were kept.
                this._RecursionSetDocBomInfoAndStrategy(curChildNode);
            }
        }

        private string _ReplacePath(string strPath)
        {
            // Matches an asm or prt extension at the end of the path, with or without a trailing
            // numeric suffix, ignoring case. For example "C:\w\top.asm.3" becomes "C:\w\top.xas"
            // and "C:\w\pin.PRT" becomes "C:\w\pin.xpr"; other paths are returned unchanged.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@".[Aa][Ss][Mm](.\d*)?$");
            System.Text.RegularExpressions.Regex reg2 = new System.Text.RegularExpressions.Regex(@".[Pp][Rr][Tt](.\d*)?$");
            if (reg.IsMatch(strPath))
            {
                strPath = reg.Replace(strPath, ".xas");
            }
            else if (reg2.IsMatch(strPath))
            {
                strPath = reg2.Replace(strPath, ".xpr");
            }
            return strPath;
        }
    }
}
