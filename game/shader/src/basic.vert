#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// EffectLightBasic's vertex shader: position * world * view * projection (registers 0-3, 4-7,
// 8-11, register k holding column k of the matrix), colour and texture coordinate passed on under
// the names SpriteBatch's vertex shader uses, so light.frag serves both.
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 vs_v0; // Position
attribute vec4 vs_v1; // Color
attribute vec4 vs_v2; // TextureCoordinate
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    mat4 world = mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);
    mat4 view = mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7]);
    mat4 projection = mat4(vs_uniforms_vec4[8], vs_uniforms_vec4[9], vs_uniforms_vec4[10], vs_uniforms_vec4[11]);
    gl_Position = vs_v0 * world * view * projection;
    vFrontColor = vs_v1;
    vTexCoord0 = vs_v2;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
