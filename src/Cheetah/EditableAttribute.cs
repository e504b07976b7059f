/*
 * Empty marker attribute that carries no data; its presence alone is the information.
 */
using System;

namespace Cheetah {
    public class EditableAttribute : Attribute {
        public EditableAttribute() {
        }
    }
}
