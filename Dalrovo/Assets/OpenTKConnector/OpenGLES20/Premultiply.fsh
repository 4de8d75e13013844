// The texel tinted by colorAdjustment, with the colour multiplied by alpha (blended ONE,
// ONE_MINUS_SRC_ALPHA).
#ifdef GL_ES
precision mediump float;
#endif

uniform sampler2D textureSampler;
uniform vec4 colorAdjustment;

varying vec2 vTextureCoordinates;

void main()
{
    vec4 color = texture2D(textureSampler, vTextureCoordinates) * colorAdjustment;
    gl_FragColor = vec4(color.rgb * color.a, color.a);
}
