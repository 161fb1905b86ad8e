/*
 * Holds a note with author and modification stamps, an optional page, a header, a body and a
 * nested configuration. CopyTo applies this instance as a patch onto another annotation: only
 * non-null members are copied, and the target's ModifiedDate is stamped when anything was. Clone
 * makes a copy that shares the strings but gets its own AnnotationConfiguration.
 */
using System;
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class Annotation
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedDate { get; set; }

        [DataMember]
        public int? Page { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public AnnotationConfiguration AnnotationConfiguration { get; set; }

        public Annotation()
        {
            // CreatedDate defaults to the creation time in UTC, and CopyTo never changes it, so
            // the target keeps this value.
            this.CreatedDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Id, CreatedDate and ModifiedDate are never copied. A member counts as changed whenever
        /// it is non-null here, even if the target already held the same value, so copying an
        /// annotation onto itself still returns true if any member is set.
        /// </summary>
        public bool CopyTo(Annotation annotation)
        {
            var changed = false;

            if (CreatedBy != null)
            {
                annotation.CreatedBy = CreatedBy;
                changed = true;
            }
            if (ModifiedBy != null)
            {
                annotation.ModifiedBy = ModifiedBy;
                changed = true;
            }
            if (Page != null)
            {
                annotation.Page = Page;
                changed = true;
            }
            if (Header != null)
            {
                annotation.Header = Header;
                changed = true;
            }
            if (Body != null)
            {
                annotation.Body = Body;
                changed = true;
            }
            if (this.AnnotationConfiguration != null)
            {
                // Cloned so that later edits to the target's configuration do not reach this
                // instance.
                annotation.AnnotationConfiguration = this.AnnotationConfiguration.Clone();
                changed = true;
            }

            if (changed)
            {
                annotation.ModifiedDate = DateTime.UtcNow;
            }

            return changed;
        }


        public Annotation Clone()
        {
            return new Annotation
            {
                Id = Id,
                CreatedBy = CreatedBy,
                CreatedDate = CreatedDate,
                ModifiedBy = ModifiedBy,
                ModifiedDate = ModifiedDate,
                Page = Page,
                Header = Header,
                Body = Body,
                AnnotationConfiguration = AnnotationConfiguration?.Clone()
            };
        }
    }
}
