namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Посетитель схемы: по методу на каждый вид элемента; по умолчанию ничего не делает.
    /// </summary>
    public abstract class SchemaVisitorBase
    {
        /// <summary>
        /// Every Visit is empty, so a subclass overrides only the kinds it needs. Accept calls only
        /// Visit(this), so children are reached only if an override visits them.
        /// </summary>
        public virtual void Visit(AllMemberRightsInfo info) { }
        public virtual void Visit(AttributeInfo info) { }
        public virtual void Visit(AttributeVisibleInfo info) { }
        public virtual void Visit(CalculationInfo info) { }
        public virtual void Visit(CommandInfo info) { }
        public virtual void Visit(CubeInfo info) { }
        public virtual void Visit(InputInfo info) { }
        public virtual void Visit(JoinInfo info) { }
        public virtual void Visit(MgDimensionInfo info) { }
        public virtual void Visit(MgInfo info) { }
        public virtual void Visit(MgLinkInfo info) { }
        public virtual void Visit(MgMeasureInfo info) { }
        public virtual void Visit(PackageInfo info) { }
        public virtual void Visit(PivotColumnInfo info) { }
        public virtual void Visit(PivotInfo info) { }
        public virtual void Visit(ReferenceInfo info) { }
        public virtual void Visit(ScriptInfo info) { }
        public virtual void Visit(SourceInfo info) { }
        public virtual void Visit(TableInfo info) { }
        public virtual void Visit(TransformationInfo info) { }
        public virtual void Visit(XMLTableInfo info) { }
    }
}
