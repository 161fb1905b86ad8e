using System.Collections.Generic;
using Configuration;

namespace Archive.Data
{
	/// <summary>
	/// Stores the notes of a document, each linked to a page or to no page.
	/// </summary>
	public interface IAnnotationStore : IStore
	{
		/// <summary>
		/// Gets the Annotation by the given id.
		/// </summary>
		/// <param name="annotationId"> specifies the annotation's id </param>
		/// <returns> Returns the according Annotation</returns>
		Annotation GetAnnotation(string annotationId);

		/// <summary>
		/// Gets Annotations of an ArchivableObject.
		/// </summary>
		/// <param name="start">for >= 1 specifies the first page to be returned</param>
		/// <param name="count">for >= 1 the number of pages to be returned; 0 returns the page without a number, -1 accounts all numbered pages, negative page counts count backwards.</param>
		/// <returns>Annotations of the ArchivableObject.</returns>
		IEnumerable<Annotation> GetAnnotations(int start, int count);

		/// <summary>
		/// Calls Annotation builder for given annotation id.
		/// </summary>
		/// <param name="annotation"> specifies the annotation value to be applied to the given ids </param>
		/// <param name="annotationIds"> specifies the annotation's id to be changed </param>
		bool SetAnnotation(Annotation annotation, params string[] annotationIds);

		/// <summary>
		/// Calls Annotation builder for given annotation id.
		/// </summary>
		/// <param name="annotations"> specifies the Annotations to be applied </param>
		bool SetAnnotations(params Annotation[] annotations);
	}
}
