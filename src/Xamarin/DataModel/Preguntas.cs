/*
 * Question and answer pair. The constructor sets both, and the Pregunta and Respuesta properties
 * can change them later.
 */
namespace Xamarin.DataModel
{
    class Preguntas
    {
		private string pregunta;
		private string respuesta;

		public Preguntas(string pregunta,string respuesta)
        {
			this.pregunta = pregunta;
			this.respuesta = respuesta;

		}

		public string Pregunta
		{
			get { return pregunta; }
			set { pregunta = value; }
		}
		public string Respuesta
		{
			get { return respuesta; }
			set { respuesta = value; }
		}
	}
}
